/*
 * Marks the to-be-continued dialog as shown once it starts, then handles its buttons. OK logs
 * acceptance, transitions to the level select and opens a survey in the browser. Cancel logs the
 * refusal and makes the same transition. Any other button name does nothing.
 */
using UnityEngine;

public class ToBeContinuedDialog : MonoBehaviour 
{
	// Use this for initialization
	void Start() 
	{
		EMGame.mainGame.GetComponent<GameData>().playerProgression.toBeContinuedDialogShown = true;
		GetComponent<EMModalDialog>().buttonPressed += this.OnButtonPressed;
	}
	
	private void OnButtonPressed(EMModalDialog dialog, string buttonName)
	{
		if(buttonName.Equals("button_ok")) {
			EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("ui_accepted_survey");
			SoundManager.mainSoundManager.PostEvent("playAccept");
			EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition("custom:levelselect:1");
			Application.OpenURL("https://www.surveymonkey.com/s/SURVEY_ID");
		} else if(buttonName.Equals("button_cancel")) {
			EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("ui_declined_survey");
			EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition("custom:levelselect:1");
		}
	}
}
