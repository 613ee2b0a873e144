/*
 * Sends the text of the dialog's Text child label as user feedback when the button named button_ok
 * is pressed.
 */
using UnityEngine;

public class FeedbackEntryDialog : MonoBehaviour
{
	
	void Start()
	{
		GetComponent<EMModalDialog>().buttonPressed += OnDialogButtonPressed;
	}
	
	void OnDialogButtonPressed (EMModalDialog dialog, string buttonName)
	{
		if (buttonName.Equals("button_ok"))
		{
			string text = transform.FindChild("Text").GetComponent<UILabel>().text;
			EMNetworkService.instance.SendUserFeedback(text);
		}
	}
}
