using UnityEngine;

public class FeedbackDialog : MonoBehaviour
{
	void Start ()
	{
		GetComponent<EMModalDialog>().buttonPressed += OnButtonPressed;
	}
	
	private void OnButtonPressed(EMModalDialog dialog, string buttonName)
	{
		//don't send a feedback email if we were able to open the mail dialog
		if (buttonName.Equals("button_ok") 
			&& !EMGame.mainGame.GetComponent<EMNativeDialogInterface>().ShowMailDialog(EMStringHelper.LocalizeWithFormat("[FEEDBACK]"), string.Empty, "feedback@studio.example")
			&& EMNetworkService.instance.CanReachInternet()) // Only show dialog if you can reach the internet.
		{
			EMDialogCreator dialogCreator = EMGame.mainGame.GetComponent<EMDialogCreator>();
			EMModalDialog entryDialog = dialogCreator.CreateDialog("FeedbackEntryDialog");
			EMDialogQueue.mainQueue.ShowDialog(entryDialog);
		}
	}
}
