using UnityEngine;

/// <summary>
/// The level's HUD on "LevelUI": play (again: stop and reset), reset, the pause menu and the hint.
/// A cinematic locks the HUD, play or the menu through its control variables.
/// </summary>
public class LevelMenu : MonoBehaviour
{
	public GameObject levelCompleteFlash;
	public GameObject levelCompleteOverlay;
	public GameObject playButton;
	public GameObject tutorialSpeechBubble2;

	private SimFlowController mSimFlowController;

	void Start()
	{
		mSimFlowController = GameObject.Find("Level").GetComponent<SimFlowController>();
	}

	bool IsLocked(string variable)
	{
		CinematicManager cinematicManager = EMGame.mainGame.GetComponent<CinematicManager>();
		return cinematicManager.IsCinematicControlVariableSet("LEVEL_DISABLE_HUD") || cinematicManager.IsCinematicControlVariableSet(variable);
	}

	void OnPlayPressed()
	{
		if (IsLocked("LEVEL_DISABLE_PLAY"))
		{
			return;
		}
		SoundManager.mainSoundManager.PostEvent("playSelect");
		if (mSimFlowController.started)
		{
			mSimFlowController.ResetLevel();
			return;
		}
		mSimFlowController.StartSim();
		playButton.GetComponent<UISprite>().spriteName = "UI_Button_Stop";
	}

	void OnResetPressed()
	{
		if (IsLocked("LEVEL_DISABLE_HUD"))
		{
			return;
		}
		SoundManager.mainSoundManager.PostEvent("playSelect");
		mSimFlowController.ResetLevel();
	}

	void OnMenuPressed()
	{
		if (IsLocked("LEVEL_DISABLE_MENU"))
		{
			return;
		}
		SoundManager.mainSoundManager.PostEvent("playSelect");
		EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("LevelPopupMenu");
	}

	// A hint bought for this level is shown (pressed again, hidden); otherwise one is offered while
	// any are left, else the hint shop opens.
	void OnHintPressed()
	{
		if (IsLocked("LEVEL_DISABLE_HUD"))
		{
			return;
		}
		SoundManager.mainSoundManager.PostEvent("playSelect");
		PlayerProgression playerProgression = EMGame.mainGame.GetComponent<GameData>().playerProgression;
		if (playerProgression.IsHintUnlockedForLevel(mSimFlowController.ChapterNumber(), mSimFlowController.LevelNumber()))
		{
			mSimFlowController.SetHintDisplay(!mSimFlowController.IsHintDisplayVisible());
		}
		else if (playerProgression.hints > 0)
		{
			EMDialogQueue.mainQueue.ShowDialog(EMGame.mainGame.GetComponent<EMDialogCreator>().CreateDialog("HintConfirmationDialog"), 0);
		}
		else
		{
			EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("HintShopMenu");
		}
	}

	public void Reset()
	{
		playButton.GetComponent<UISprite>().spriteName = "UI_Button_Play";
	}
}
