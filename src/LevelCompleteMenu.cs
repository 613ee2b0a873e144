using UnityEngine;

/// <summary>
/// Shown when a level is finished: the hearts found, whether that is a new solution, and the way
/// on to the next level or back to the chapter's level select.
/// </summary>
public class LevelCompleteMenu : MonoBehaviour
{
	public UISprite[] hearts;
	public GameObject newSolution;

	private SimFlowController mSimFlowController;

	void Awake()
	{
		mSimFlowController = GameObject.Find("Level").GetComponent<SimFlowController>();
	}

	public void StartAnimations()
	{
		// Chapter 4 levels with an even absolute number count notes, as the pause menu shows.
		string icon = mSimFlowController.ChapterNumber() == 4 && mSimFlowController.AbsoluteLevelNumber() % 2 == 0 ? "Note" : "Heart";
		int collected = mSimFlowController.CollectedHearts();
		for (int i = 0; i < hearts.Length; i++)
		{
			hearts[i].spriteName = "UI_Icon_Solution_1" + icon + (i < collected ? "_Solved" : "_Unsolved");
			if (i < collected)
			{
				hearts[i].transform.localScale = Vector3.zero;
				TweenScale.Begin(hearts[i].gameObject, 0.25f, Vector3.one).delay = 0.25f * i;
			}
		}
		newSolution.SetActive(mSimFlowController.newlyUnlockedSolution > 0);
		// The game's last level, finished for the first time: the to-be-continued dialog, once.
		if (mSimFlowController.AbsoluteLevelNumber() == 100 && !EMGame.mainGame.GetComponent<GameData>().playerProgression.toBeContinuedDialogShown)
		{
			EMDialogQueue.mainQueue.ShowDialog(EMGame.mainGame.GetComponent<EMDialogCreator>().CreateDialog("ToBeContinuedDialog"));
		}
	}

	void OnNextPressed()
	{
		SoundManager.mainSoundManager.PostEvent("playAccept");
		if (mSimFlowController.LevelNumber() == ChapterProgression.NumLevels)
		{
			OnLevelSelectPressed();
			return;
		}
		// Level 2 is played as its tutorial version until the chapter 1 level 3 outro has been seen,
		// as in the level select.
		int next = mSimFlowController.AbsoluteLevelNumber() + 1;
		bool tutorial = next == 2 && !EMGame.mainGame.GetComponent<GameData>().playerProgression.HasOutroBeenViewedForLevel(1, 3);
		EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition(tutorial ? "Level_T002" : "Level_" + next.ToString().PadLeft(3, '0'));
	}

	void OnLevelSelectPressed()
	{
		SoundManager.mainSoundManager.PostEvent("playAccept");
		EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition("custom:levelselect:" + mSimFlowController.ChapterNumber());
	}
}
