/*
 * Reads the e-mail that TransferMenu passed as transition data. OK sends a Hello request that
 * carries the typed code, with that e-mail as the authenticator name. On success it parses the
 * Hello response, switches the authenticator to the mailto form and puts the e-mail on the
 * pasteboard. It then downloads the account's snapshot and opens the Lobby. mRequest holds
 * whichever request is under way, Hello or download.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Takes over an account that has a backup e-mail: the player types the code the server sent to
/// that e-mail (handed over by TransferMenu as the transition data), Hello carries it, and the
/// account's snapshot is downloaded as in TransferMenu.
/// </summary>
public class ChallengeCodeMenu : MonoBehaviour
{
	public UILabel codeLabel;
	public GameObject okButton;

	private string mEmail;
	private EMGameServerRequest mRequest;
	private bool mClearOldProgress;

	void Start()
	{
		mEmail = (string)EMGame.mainGame.GetComponent<EMSceneTransitioner>().transitionData;
	}

	private string EnteredCode()
	{
		return codeLabel.text.Trim();
	}

	void OnOKPressed()
	{
		SoundManager.mainSoundManager.PostEvent("playAccept");

		// Nothing is sent while a request is under way or before a code has been typed, so
		// repeated presses cannot start a second Hello.
		if(mRequest == null && EnteredCode().Length > 0) {
			mRequest = new EMGameServerRequest(null, null);
			mRequest.identity.authenticatorName = mEmail;
			mRequest.challengeCode = EnteredCode();
			mRequest.AddEnvelope("Hello", null);
			mRequest.requestFinished += OnHelloRequestFinished;
			mRequest.requestFailed += OnHelloRequestFailed;
			EMGameServerRequestQueue.mainQueue.SendRequest(mRequest);
		}
	}

	private void OnHelloRequestFinished(EMGameServerRequest request, List<EMGameServerRequestEnvelope> envelopes)
	{
		mRequest = null;
		// A negative status in the first envelope counts as a connectivity failure, not a wrong
		// code.
		if(envelopes[0].status < 0) {
			EMNetworkService.instance.ShowSpecificConnectivityErrorMessage();
			return;
		}

		string oldProfileKey = EMGame.mainGame.account.profileKey;
		EMNetworkService.instance.helloReceived = true;
		EMNetworkService.instance.ParseHelloResponse(envelopes[0]);
		// Old progress is cleared when there was no profile key before, or when Hello changed it,
		// so another account's progress is never merged into this one.
		mClearOldProgress = oldProfileKey == null || !oldProfileKey.Equals(EMGame.mainGame.account.profileKey);

		EMGame.mainGame.GetComponent<NetworkServiceManager>().ChangeAuthenticator("mailto:" + mEmail);
		EMPasteboardInterface.SetValue(EMSettings.instance.StringValue("email_pasteboard"), mEmail);

		// The download request is kept in mRequest too, so OK stays inert until the snapshot has
		// arrived or failed.
		mRequest = DownloadSnapshotHelper.GenerateAndSendDownloadRequest();
		mRequest.requestFinished += OnDownloadSnapshotFinished;
		mRequest.requestFailed += OnDownloadSnapshotFailed;
	}

	private void OnHelloRequestFailed(EMGameServerRequest request, EMGameServerRequestError error)
	{
		mRequest = null;
		// -26: the code is wrong; the player may type it again or go back.
		if(error.code == -26) {
			EMGame.mainGame.ShowStartOfGameError("[CHALLENGE_CODE_WRONG]");
		} else {
			EMNetworkService.instance.ShowSpecificConnectivityErrorMessage();
		}
	}

	private void OnDownloadSnapshotFinished(EMGameServerRequest request, List<EMGameServerRequestEnvelope> envelopes)
	{
		DownloadSnapshotHelper.DownloadSnapshotFinished(envelopes, mClearOldProgress);
		EMGame.mainGame.RegisterForRemoteNotifications();
		EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition("Lobby");
		mRequest = null;
	}

	private void OnDownloadSnapshotFailed(EMGameServerRequest request, EMGameServerRequestError error)
	{
		EMGame.mainGame.ShowNetworkError("[GAME_TRANSFER_FAILED]", error);
		mRequest = null;
	}

	void OnBackPressed()
	{
		SoundManager.mainSoundManager.PostEvent("playCancel");
		EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition("TransferMenu");
	}

	void Update()
	{
		// The OK button pulses only while the trimmed code is non-empty.
		okButton.GetComponent<Pulse>().enabled = EnteredCode().Length > 0;
	}
}
