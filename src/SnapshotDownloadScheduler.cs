/*
 * Customizes snapshot download. The pasteboard helpers build keys from a settings value plus the
 * authenticator name with "mailto:" stripped. Download results feed one shared alert dialog: a
 * response with status 0 or above, or exactly -2, stores its envelope on the dialog, while any
 * other status goes through LoginRequired and shows the same dialog with no data. Closing the
 * dialog either decodes the stored snapshots and goes to the title menu, or clears the account
 * identity and goes to the transfer menu. Only the "transfer" snapshot class is requested.
 */
using UnityEngine;

public class SnapshotDownloadScheduler : EMSnapshotDownloadScheduler 
{
	/// <summary>
	/// Holds the one open download alert, so repeated results update its data instead of stacking
	/// new dialogs. It is reset when that dialog closes or is force-closed.
	/// </summary>
	private EMModalDialog mSnapshotDownloadDialog;
	
	/// <summary>
	/// Pasteboard keys are the setting plus "." plus the e-mail of the authenticator; durable keys are
	/// skipped when there is no name, while ephemeral keys fall back to "guest".
	/// </summary>
	protected override void ClearDurableNameFromPasteboard()
	{
		if(EMGame.mainGame.account.authenticatorName == null) {
			return;
		}
		
		string pasteboardDurName = EMSettings.instance.StringValue("durable_pasteboard") + "." + EMGame.mainGame.account.authenticatorName.Replace("mailto:", string.Empty);
		EMPasteboardInterface.SetValue(pasteboardDurName, null);
	}
	
	protected override void ClearEphemeralNameFromPasteboard()
	{
		string authenticatorName = EMGame.mainGame.account.authenticatorName;
		if(authenticatorName == null) {
			authenticatorName = "guest";
		}
		
		string pasteboardEphName = EMSettings.instance.StringValue("ephemeral_pasteboard") + "." + authenticatorName.Replace("mailto:", string.Empty);
		EMPasteboardInterface.SetValue(pasteboardEphName, null);
	}
	
	protected override string DurableNameFromPasteboard()
	{
		if(EMGame.mainGame.account.authenticatorName == null) {
			return null;
		}
		
		string pasteboardDurName = EMSettings.instance.StringValue("durable_pasteboard") + "." + EMGame.mainGame.account.authenticatorName.Replace("mailto:", string.Empty);
		return EMPasteboardInterface.GetValueFromPasteboard(pasteboardDurName);
	}
	
	protected override void EmptySnapshotDownloaded()
	{
		EMNetworkService.instance.needSnapshotDownload = false;
	}
	
	protected override string EphemeralNameFromPasteboard() 
	{
		string authenticatorName = EMGame.mainGame.account.authenticatorName;
		if(authenticatorName == null) {
			authenticatorName = "guest";
		}
		
		string pasteboardEphName = EMSettings.instance.StringValue("ephemeral_pasteboard") + "." + authenticatorName.Replace("mailto:", string.Empty);
		return EMPasteboardInterface.GetValueFromPasteboard(pasteboardEphName);
	}
	
	private void ShowSnapshotDownloadedDialog(EMGameServerRequestEnvelope envelope)
	{
		if(mSnapshotDownloadDialog != null) {
			// An already open dialog just takes the newest envelope, so the last result to arrive
			// decides what happens on close.
			mSnapshotDownloadDialog.extraData = envelope;
		} else {
			mSnapshotDownloadDialog = EMGame.mainGame.ShowAlert("[ACCESS_RIGHTS_TRANSFERRED]");
			mSnapshotDownloadDialog.extraData = envelope;
			// Handlers are attached only when the dialog is created, so each dialog has exactly
			// one subscription of each.
			mSnapshotDownloadDialog.dialogClosed += this.OnSnapshotDownloadDialogClosed;
			mSnapshotDownloadDialog.dialogForceClosed += this.OnSnapshotDownloadDialogForceClosed;
		}
	}
	
	private void OnSnapshotDownloadDialogClosed(EMModalDialog dialog)
	{
		// Close events from any other dialog are ignored.
		if(dialog == mSnapshotDownloadDialog) {
			// A null extraData comes from LoginRequired. The identity names are wiped so that the
			// transfer menu starts from a blank account.
			if(dialog.extraData == null) {
				EMGame.mainGame.account.ephemeralName = null;
				EMGame.mainGame.account.durableName = null;
				EMGame.mainGame.account.authenticatorName = null;
				
				EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition("TransferMenu");
			} else {
				EMGameServerRequestEnvelope envelope = (EMGameServerRequestEnvelope)dialog.extraData;
				GameStateDecoder decoder = new GameStateDecoder();
				// Snapshots are decoded only when the player dismisses the dialog, not when the
				// download completes.
				decoder.DecodeSnapshots(envelope.payload, false);
				EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition("TitleMenu");
			}
			// Cleared on both branches, so no further download is scheduled after the player has
			// responded.
			EMNetworkService.instance.needSnapshotDownload = false;
			mSnapshotDownloadDialog = null;
		}
	}
	
	private void OnSnapshotDownloadDialogForceClosed(EMModalDialog dialog)
	{
		if(dialog == mSnapshotDownloadDialog) {
			// A forced close only forgets the dialog, without decoding or touching
			// needSnapshotDownload; the next result then creates a fresh dialog.
			mSnapshotDownloadDialog = null;
		}
	}
	
	protected override void LoginRequired()
	{
		ShowSnapshotDownloadedDialog(null);
	}
	
	protected override void SnapshotDownloaded(System.Collections.Generic.List<EMGameServerRequestEnvelope> envelopes)
	{
		EMGameServerRequestEnvelope downloadSnapshotResponseEnvelope = envelopes[0];
		// Only the first envelope is inspected. On the accepted statuses, needSnapshotDownload is
		// cleared at once, before the player has closed the dialog.
		if(downloadSnapshotResponseEnvelope.status >= 0 || downloadSnapshotResponseEnvelope.status == -2) {
			NewerSnapshotDownloaded(envelopes);
			EMNetworkService.instance.needSnapshotDownload = false;
		} else {
			LoginRequired();
		}
	}
	
	private void NewerSnapshotDownloaded(System.Collections.Generic.List<EMGameServerRequestEnvelope> envelopes)
	{
		EMGameServerRequestEnvelope downloadSnapshotResponseEnvelope = envelopes[0];
		ShowSnapshotDownloadedDialog(downloadSnapshotResponseEnvelope);
	}
	
	protected override System.Collections.Generic.List<object> SnapshotsToDownload()
	{
		System.Collections.Generic.List<object> snapshotClassesToDownload = new System.Collections.Generic.List<object>();
		snapshotClassesToDownload.Add("transfer");
		return snapshotClassesToDownload;
	}
}
