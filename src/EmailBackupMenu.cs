/*
 * Shows the account's backup email and lets the player submit a new one. On OK, a scrubbed address
 * is sent as a Hello request with a mailto: identity if it is valid and differs from the stored
 * authenticator name. Only one request can be pending, because mHelloRequest stays set until one
 * of its callbacks clears it. Success switches the authenticator and refreshes the labels, and
 * failure shows an email-in-use or connectivity error. Every frame, Update pulses the OK button
 * while the entered text is a valid email that differs from the one shown at the last refresh.
 */
using UnityEngine;
using System.Collections.Generic;

public class EmailBackupMenu : MonoBehaviour
{	
	public UILabel labelTapToChange;
	public UILabel labelEmailEntry;
	public UILabel labelDirections;
	public GameObject okButton;

	private EMGameServerRequest mHelloRequest;
	/// <summary>
	/// Holds the email label's text from the last UpdateLabels call, and Update compares against it
	/// to detect an edit.
	/// </summary>
	private string mCurrentEmail;
	
	private void Start()
	{
		UpdateLabels();
	}
	
	private void UpdateLabels()
	{
		string authName = EMGame.mainGame.account.authenticatorName;
		
		if (authName != null
			&& authName.Length > 0)
		{
			this.labelEmailEntry.text = authName.Replace("mailto:", string.Empty);
			this.labelEmailEntry.GetComponent<UIInput>().value = this.labelEmailEntry.text;
			this.labelTapToChange.text = EMStringHelper.LocalizeWithFormat("[TAP_TO_CHANGE]");
			this.labelDirections.text = EMStringHelper.LocalizeWithFormat("[DATA_BACKED_UP]");
		}
		else
		{
			this.labelTapToChange.text = EMStringHelper.LocalizeWithFormat("[TAP_TO_ENTER_EMAIL]");
			this.labelDirections.text = EMStringHelper.LocalizeWithFormat("[BACKUP_DATA]");
		}
		
		mCurrentEmail = this.labelEmailEntry.text;
	}
	
	private void OnBackPressed()
	{
		EMGame.mainGame.GetComponent<EMMenuStack>().GoBack();
	}
	
	private void OnClosePressed()
	{
		EMGame.mainGame.GetComponent<EMMenuStack>().CloseAllMenus();
	}
	
	private string ScrubbedEmail()
	{
		string enteredEmail = this.transform.FindChild ("EmailLabel").GetComponent<UILabel> ().text;
		enteredEmail = EMStringHelper.ScrubEmail(enteredEmail);
		return enteredEmail;
	}
	
	private void OnOKPressed()
	{
		if (!EMGame.mainGame.CheckCanAccessNetworkAndShowErrorIfNecessary())
		{
			return;
		}
		
		SoundManager.mainSoundManager.PostEvent("playAccept");
		
		string email = ScrubbedEmail();
		string originalEmail = EMGame.mainGame.account.authenticatorName ?? string.Empty;
		
		// Skips sending while a request is still pending, and skips resubmitting the address that
		// is already stored.
		if ((mHelloRequest == null)
			&& EMStringHelper.IsEmailValid(email)
			&& !email.Equals(originalEmail.Replace("mailto:", string.Empty)))
		{
			mHelloRequest = new EMGameServerRequest(null, null);
			
			EMIdentityTuple idTuple = new EMIdentityTuple();
			idTuple.authenticatorName = "mailto:" + email;
			idTuple.ephemeralName = EMGame.mainGame.account.ephemeralName;
			idTuple.durableName = null;
			
			mHelloRequest.identity = idTuple;
			mHelloRequest.AddEnvelope("Hello", null);
			mHelloRequest.extraData = idTuple.authenticatorName;
			mHelloRequest.requestFinished += OnRequestFinished;
			mHelloRequest.requestFailed += OnRequestFailed;
			
			EMGameServerRequestQueue.mainQueue.SendRequest(mHelloRequest);
		}
	}

	private void OnRequestFinished(EMGameServerRequest request, List<EMGameServerRequestEnvelope> envelopes)
	{
		// Uses the mailto-prefixed address stored in extraData at send time, not the label, which
		// the player can edit while the request is in flight.
		string email = (string)mHelloRequest.extraData;
		EMGame.mainGame.GetComponent<NetworkServiceManager>().ChangeAuthenticator(email);

		EMFlurryInterface.LogEvent("email_changed");
		EMGame.mainGame.ShowAlert("[EMAIL_CHANGED]");
		UpdateLabels();
		mHelloRequest = null;
	}

	private void OnRequestFailed(EMGameServerRequest request, EMGameServerRequestError error)
	{
		EMGame.mainGame.GetComponent<ClientOutOfDateErrorHandler>().HandleOutOfDateError(error);

		if (error.code == -29)
		{
			EMGame.mainGame.ShowError("[EMAIL_IN_USE]");
		}
		else
		{
			EMNetworkService.instance.ShowSpecificConnectivityErrorMessage();
		}

		mHelloRequest = null;
	}

	private void Update()
	{
		EMGenericPluginInterface.ChangeKeyboardAutocapitalization(1);
		
		// pulse OK while a new valid email is entered
		this.okButton.GetComponent<Pulse>().enabled =
			EMStringHelper.IsEmailValid(ScrubbedEmail())
			&& labelEmailEntry.text != mCurrentEmail;
	}
}
