/*
 * Lets a player recover or transfer progress by entering an email. OK sends an authorizer
 * pre-test, and only a failure with code -30 leads on to a Hello request. That request is built
 * from the durable or ephemeral names stored on the pasteboard under the email, or under "guest".
 * A successful Hello either saves, uploads and enters the lobby, or, when a stored name was found,
 * switches the authenticator and downloads snapshots before entering the lobby. The pre-test and
 * Hello fields are non-null only while those requests are in flight, which stops duplicate sends.
 */
using UnityEngine;

public class TransferMenu : MonoBehaviour 
{
	private UILabel mEmailEntryWidget;
	/// <summary>
	/// True when no email was on the pasteboard at start, so the eventual success is also logged as
	/// completing a blank login.
	/// </summary>
	private bool mBlankLogin;
	/// <summary>
	/// Set by SendHelloRequest when a stored durable or ephemeral name was found. It decides
	/// whether a successful Hello downloads snapshots or just saves and enters the lobby.
	/// </summary>
	private bool mNeedSnapshotDownload;
	private EMGameServerRequest mAuthorizerPreTest;
	private EMGameServerRequest mHelloRequest;
	private EMGameServerRequest mDownloadSnapshotRequest;
	/// <summary>
	/// Stays true unless the Hello response keeps the same profile key as before. It is passed to
	/// DownloadSnapshotHelper.DownloadSnapshotFinished.
	/// </summary>
	private bool mClearOldProgress = true;
	
	public GameObject okButton;
	
	// Use this for initialization
	void Start() 
	{
		mEmailEntryWidget = transform.FindChild("EmailLabel").GetComponent<UILabel>();
		
		// A previously used email is prefilled into both the label and its input, so the two start
		// out in agreement.
		string pasteboardEmail = EMPasteboardInterface.GetValueFromPasteboard(EMSettings.instance.StringValue("email_pasteboard"));
		if(pasteboardEmail != null) {
			mEmailEntryWidget.text = pasteboardEmail;
			
			UIInput emailInput = mEmailEntryWidget.GetComponent<UIInput>();
			emailInput.value = pasteboardEmail;
		} else {
			EMFlurryInterface.LogEvent("blank_login");
			mBlankLogin = true;
		}
	}
	
	private string ScrubbedEmail() {
		return EMStringHelper.ScrubEmail(mEmailEntryWidget.text);
	}
	
	private void SendAuthorizerPreTestRequest() {
		// While a pre-test is in flight, repeated OK presses send nothing; both completion
		// handlers reset the field.
		if(mAuthorizerPreTest == null) {
			string scrubbedEmail = ScrubbedEmail();
			
			mAuthorizerPreTest = new EMGameServerRequest(null, null);
			mAuthorizerPreTest.delegateHandlesEphemeralRevocation = true;
			mAuthorizerPreTest.isAuthorizerPreTest = true;
			mAuthorizerPreTest.identity.authenticatorName = scrubbedEmail;
			// The request carries only a "Null" envelope; what matters is the authenticator name
			// set on its identity.
			mAuthorizerPreTest.AddEnvelope("Null", null);
			mAuthorizerPreTest.requestFinished += this.OnAuthorizerPreTestFinished;
			mAuthorizerPreTest.requestFailed += this.OnAuthorizerPreTestFailed;
			EMGameServerRequestQueue.mainQueue.SendRequest(mAuthorizerPreTest);
		}
	}
	
	private void OnAuthorizerPreTestFinished(EMGameServerRequest request, System.Collections.Generic.List<EMGameServerRequestEnvelope> envelopes)
	{
		// A successful pre-test only clears the field, and no Hello follows from this path.
		mAuthorizerPreTest = null;
	}
	
	private void OnAuthorizerPreTestFailed(EMGameServerRequest request, EMGameServerRequestError error)
	{
		Debug.Log("AuthorizerPreTestFailed: " + error.code);
		
		// Code -30 moves on to Hello and -31 shows a start-of-game error. Every other code shows
		// the generic connectivity message.
		if(error.code == -30) {
			SendHelloRequest();
		} else if(error.code == -31) {
			EMGame.mainGame.ShowStartOfGameError("[ACCOUNT_DOESNT_EXIST]");
		} else {
			EMNetworkService.instance.ShowSpecificConnectivityErrorMessage();
		}
		
		mAuthorizerPreTest = null;
	}
	
	private void SendHelloRequest()
	{
		if(mHelloRequest == null) {
			string scrubbedEmail = EMStringHelper.ScrubEmail(mEmailEntryWidget.text);
			// The raw text decides between the email and "guest", but the scrubbed email is what
			// goes into the key, which is the settings value plus "." plus userKey.
			string userKey = mEmailEntryWidget.text.Length > 0 ? scrubbedEmail : "guest";
			string pasteboardDurName = EMSettings.instance.StringValue("durable_pasteboard") + "." + userKey;
			string pasteboardEphName = EMSettings.instance.StringValue("ephemeral_pasteboard") + "." + userKey;
			
			
			string transferredProfileKey = EMPasteboardInterface.GetValueFromPasteboard(pasteboardDurName);
			string transferredEphName = EMPasteboardInterface.GetValueFromPasteboard(pasteboardEphName);
			
			// Empty pasteboard values are turned into null, so the checks below and the request
			// constructor see a single "absent" value.
			if(string.IsNullOrEmpty(transferredProfileKey)) {
				transferredProfileKey = null;
			}
			
			if(string.IsNullOrEmpty(transferredEphName)) {
				transferredEphName = null;
			}
			
			// A durable name takes priority: if both are stored, only the durable one is sent. An
			// ephemeral-only match is also copied into the account. Either match sets
			// mNeedSnapshotDownload.
			if(transferredProfileKey != null && transferredProfileKey.Length > 0) {
				transferredEphName = null;
				mNeedSnapshotDownload = true;
			} else if(transferredEphName != null && transferredEphName.Length > 0) {
				EMGame.mainGame.account.ephemeralName = transferredEphName;
				transferredProfileKey = null;
				mNeedSnapshotDownload = true;
			}
			
			mHelloRequest = new EMGameServerRequest(transferredEphName, transferredProfileKey);
			mHelloRequest.delegateHandlesEphemeralRevocation = true;
			
			if(scrubbedEmail.Length > 0) {
				// The "mailto:" form is kept on the request so the success handler can pass it to
				// ChangeAuthenticator.
				mHelloRequest.extraData = "mailto:" + scrubbedEmail;
			}
			
			// The email is sent as the authenticator only when no stored name was found, meaning a
			// plain email login.
			if(transferredEphName == null && transferredProfileKey == null && mEmailEntryWidget.text.Length > 0) {
				mHelloRequest.identity.authenticatorName = scrubbedEmail;
			}
			
			mHelloRequest.requestFinished += this.OnHelloRequestFinished;
			mHelloRequest.requestFailed += this.OnHelloRequestFailed;
			mHelloRequest.AddEnvelope("Hello", null);
			EMGameServerRequestQueue.mainQueue.SendRequest(mHelloRequest);
		}
	}
	
	private void OnHelloRequestFinished(EMGameServerRequest request, System.Collections.Generic.List<EMGameServerRequestEnvelope> envelopes)
	{
		EMGameServerRequestEnvelope helloResponseEnvelope = envelopes[0];
		// Only the first envelope's status is checked; a negative status shows the connectivity
		// message and proceeds no further.
		if(helloResponseEnvelope.status >= 0) {
			string oldProfileKey = EMGame.mainGame.account.profileKey;
			EMNetworkService.instance.helloReceived = true;
			EMNetworkService.instance.ParseHelloResponse(helloResponseEnvelope);
			
			string newProfileKey = EMGame.mainGame.account.profileKey;
			
			// Progress-clearing is switched off only when both keys exist and are equal, as on a
			// re-login to the same profile. A null on either side leaves it true.
			if(oldProfileKey != null && newProfileKey != null && oldProfileKey.Equals(newProfileKey)) {
				mClearOldProgress = false;
			}
			
			if(!mNeedSnapshotDownload) {
				EMGame.mainGame.GetComponent<SaveManager>().Save();
				EMNetworkService.instance.ForceScheduling<EMSnapshotUploadScheduler>(null);
				EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition("Lobby");
				EMGame.mainGame.RegisterForRemoteNotifications();
				
				if(mBlankLogin) {
					EMFlurryInterface.LogEvent("blank_login_complete");
				}
			} else {
				// The lobby transition is deferred to OnDownloadSnapshotFinished; here the
				// authenticator is switched before the download request is sent.
				EMGame.mainGame.GetComponent<NetworkServiceManager>().ChangeAuthenticator((string)mHelloRequest.extraData);
				
				mDownloadSnapshotRequest = DownloadSnapshotHelper.GenerateAndSendDownloadRequest();
				mDownloadSnapshotRequest.requestFinished += this.OnDownloadSnapshotFinished;
				mDownloadSnapshotRequest.requestFailed += this.OnDownloadSnapshotFailed;
			}
			
			// The email is written to the pasteboard only after a successful Hello, so a later
			// Start prefills it.
			if(mEmailEntryWidget.text.Length > 0) {
				string scrubbedEmail = EMStringHelper.ScrubEmail(mEmailEntryWidget.text);
				EMPasteboardInterface.SetValue(EMSettings.instance.StringValue("email_pasteboard"), scrubbedEmail);
			}
		} else {
			EMNetworkService.instance.ShowSpecificConnectivityErrorMessage();
		}
		
		// Cleared on every outcome so a later OK can send a new Hello.
		mHelloRequest = null;
	}
	
	private void OnHelloRequestFailed(EMGameServerRequest request, EMGameServerRequestError error)
	{
		Debug.LogError("Hello Failed: " + error.code);
		// Cleared before the branches because the retries below call SendHelloRequest, which does
		// nothing while this field is set.
		mHelloRequest = null;
		
		if(error.code == -26 || error.code == -25) {
			// Owner has set a backup email with us, prompt for a confirmation code
			string emailAttempt = EMStringHelper.ScrubEmail(mEmailEntryWidget.text);
			// Without a scrubbed email, no transition happens and the player stays on this menu.
			if(emailAttempt.Length > 0) {
				EMGame.mainGame.GetComponent<EMSceneTransitioner>().transitionData = emailAttempt;
				EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition("ChallengeCodeMenu");
			}
		} else if(error.code == -23) {
			// Bad pasteboard name, no account exists for profile key genereated
			string scrubbedEmail = EMStringHelper.ScrubEmail(mEmailEntryWidget.text);
			// Deleting the durable entry means the retried Hello can fall back only to an
			// ephemeral name or a plain email login.
			string userKey = scrubbedEmail.Length > 0 ? scrubbedEmail.ToLower() : "guest";
			string pasteboardDurName = EMSettings.instance.StringValue("durable_pasteboard") + "." + userKey;
			EMPasteboardInterface.SetValue(pasteboardDurName, null);
			
			// Try again, assuming we're just here for the recovery process of transfer
			SendHelloRequest();
		} else if(error.code == -22 || error.code == -28) {
			// Ephemeral name no longer in use... clear it out and then try again.
			EMGame.mainGame.account.ephemeralName = null;
			string scrubbedEmail = EMStringHelper.ScrubEmail(mEmailEntryWidget.text);
			string userKey = scrubbedEmail.Length > 0 ? scrubbedEmail.ToLower() : "guest";
			// With the ephemeral entry and the account's ephemeral name both cleared, the retry
			// can use only a durable name or a plain email login.
			string pasteboardEphName = EMSettings.instance.StringValue("ephemeral_pasteboard") + "." + userKey;
			EMPasteboardInterface.SetValue(pasteboardEphName, null);
			
			// Try again, assuming we're just here for the recovery process of transfer
			SendHelloRequest();
		} else {
			EMNetworkService.instance.ShowSpecificConnectivityErrorMessage();
		}
	}
	
	private void OnDownloadSnapshotFinished(EMGameServerRequest request, System.Collections.Generic.List<EMGameServerRequestEnvelope> envelopes)
	{
		Debug.Log("Download snapshot finished");
		// mClearOldProgress, as decided by the Hello response, is passed on together with the
		// downloaded envelopes.
		DownloadSnapshotHelper.DownloadSnapshotFinished(envelopes, mClearOldProgress);
		
		EMGame.mainGame.RegisterForRemoteNotifications();
		
		if(mBlankLogin) {
			EMFlurryInterface.LogEvent("blank_login_complete");
		}
		
		EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition("Lobby");
			
		mDownloadSnapshotRequest = null;
	}
	
	private void OnDownloadSnapshotFailed(EMGameServerRequest request, EMGameServerRequestError error)
	{
		Debug.LogError("DownloadSnapshot Failed: " + error.code);
		// On failure the player stays on this menu with a network error, and no retry is made.
		EMGame.mainGame.ShowNetworkError("[GAME_TRANSFER_FAILED]", error);
		mDownloadSnapshotRequest = null;
	}
	
	void OnOKPressed()
	{
		SoundManager.mainSoundManager.PostEvent("playAccept");
		
		// With an invalid email, OK plays its sound and nothing else.
		if(EMStringHelper.IsEmailValid(ScrubbedEmail())) {
			SendAuthorizerPreTestRequest();
		}
	}
	
	void OnCancelPressed()
	{
		SoundManager.mainSoundManager.PostEvent("playCancel");
		EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition("TitleMenu");
	}
	
	// Update is called once per frame
	void Update() 
	{
		EMGenericPluginInterface.ChangeKeyboardAutocapitalization(1);
		// The pulse follows email validity frame by frame as the player types; keyboard
		// autocapitalization is reapplied every frame as well.
		okButton.GetComponent<Pulse>().enabled = EMStringHelper.IsEmailValid(ScrubbedEmail());
	}
}
