/*
 * A confirmation dialog that shows the player's hint count and, on OK, spends one hint on the
 * level that is currently loaded. OK does nothing unless a Level object, its SimFlowController and
 * the player progression all exist. Otherwise it unlocks the hint for that chapter and level,
 * takes one hint off the count and shows it. It then forces an upload to be scheduled through
 * EMSnapshotUploadScheduler and saves.
 */
using UnityEngine;

public class HintConfirmationDialog : MonoBehaviour
{
	public GameObject hintsAvailableLabel;
	
	void Start ()
	{
		PlayerProgression playerProgression = EMGame.mainGame.GetComponent<GameData>().playerProgression;
		
		this.hintsAvailableLabel.GetComponent<UILabel>().text = EMStringHelper.LocalizeWithFormat("[HINTS_AVAILABLE]", playerProgression.hints);
		
		GetComponent<EMModalDialog>().buttonPressed += OnButtonPressed;
	}
	
	private void OnButtonPressed(EMModalDialog dialog, string buttonName)
	{
		if (buttonName.Equals("button_ok")) 
		{			
			GameObject levelObj = GameObject.Find("Level");
			if (levelObj == null)
			{
				return;
			}

			SimFlowController simFlowController = levelObj.GetComponent<SimFlowController>();
			if (simFlowController == null)
			{
				return;
			}
			
			PlayerProgression playerProgression = EMGame.mainGame.GetComponent<GameData>().playerProgression;
			if (playerProgression == null)
			{
				return;
			}
			
			EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("ui_hint_spent");
			
			playerProgression.UnlockHintForLevel(simFlowController.ChapterNumber(), simFlowController.LevelNumber());
			playerProgression.hints--;
												
			simFlowController.SetHintDisplay(true);

			EMNetworkService.instance.ForceScheduling<EMSnapshotUploadScheduler>(null);
			EMGame.mainGame.GetComponent<SaveManager>().Save();
		}
	}
}
