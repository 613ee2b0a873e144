/*
 * Drives the in-level pause popup. Start looks up the scene's "Level" object for its
 * SimFlowController, titles the popup with the chapter and level numbers, and fills in the heart
 * or note icons for the level. The button handlers play an accept sound, then open another menu,
 * go back, leave for level select, or reload the current scene. Every handler except Resume and
 * the menu openers reads mSimFlowController, so they depend on Start having run first.
 */
using UnityEngine;

public class LevelPopupMenu : MonoBehaviour {
    /// <summary>
    /// Found by name in Start and shared by the title, back, restart and heart code; it stays null
    /// if the popup is pressed before Start.
    /// </summary>
    private SimFlowController mSimFlowController;
    
    void Start() {
		mSimFlowController = GameObject.Find("Level").GetComponent<SimFlowController>();
		int chapterNum = mSimFlowController.ChapterNumber();
  		int levelNum = mSimFlowController.LevelNumber();  
		transform.Find("Label").GetComponent<UILabel>().text = EMStringHelper.LocalizeWithFormat("[CHAPTER_N_N]", chapterNum, levelNum);  
		
		PopulateHearts();
    }
    
    public void OnAchievementsPressed() {
	 	SoundManager.mainSoundManager.PostEvent("playAccept");
        EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("AchievementsMenu");
    }
    public void OnBackPressed() {
		SoundManager.mainSoundManager.PostEvent("playAccept");
		int chapterNum = mSimFlowController.ChapterNumber();
		// Level select is reached through a custom transition string that carries the chapter, for
		// example chapter 2 gives "custom:levelselect:2".
		EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition("custom:levelselect:" + chapterNum);
    }
    public void OnCreditsPressed() {
	 	SoundManager.mainSoundManager.PostEvent("playAccept");
        EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("CreditsMenu");
    }
    public void OnOptionsPressed() {
	 	SoundManager.mainSoundManager.PostEvent("playAccept");
        EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("OptionsMenu");
    }
    public void OnResumePressed() {
	 	SoundManager.mainSoundManager.PostEvent("playAccept");
        EMGame.mainGame.GetComponent<EMMenuStack>().GoBack();
    }
	public void OnRestartPressed() {	
		EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("ui_reset_tiles");
		SoundManager.mainSoundManager.PostEvent("playAccept");		
		// Disabling the controller stops its Unity updates while the scene reloads below.
		mSimFlowController.enabled = false;
		// Cinematic 1 is restarted with intro and outro suppressed, so the reload does not replay
		// them.
		EMGame.mainGame.GetComponent<CinematicManager>().RestartCurrentCinematic(1);
		EMGame.mainGame.GetComponent<CinematicManager>().suppressIntroOutro = true;
		// Reloads the scene that is loaded now by name, which resets the level.
		EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition(Application.loadedLevelName);
	}

	private void PopulateHearts() {
		Transform levelStats = transform.FindChild("LevelStats");
		int levelNum = mSimFlowController.LevelNumber();
		int chapterNum = mSimFlowController.ChapterNumber();
		int absoluteLevelNum = mSimFlowController.AbsoluteLevelNumber();			
		// Chapter 4 levels with an even absolute number use note icons instead of hearts, so all
		// three slots are first reset to the unsolved note sprite.
		bool isNotesLevel = chapterNum == 4 && absoluteLevelNum % 2 == 0;
		if (isNotesLevel) {
			for (int i = 1; i <= 3; i++) {
				UISprite sprite = levelStats.FindChild("EmptyHeart" + i).GetComponent<UISprite>();
				sprite.spriteName = "UI_Icon_Solution_1Note_Unsolved";
			}
		} 
		
		PlayerProgression playerProgression = EMGame.mainGame.GetComponent<GameData>().playerProgression;
        System.Collections.Generic.List<int> solutions = playerProgression.HeartSolutionsForLevel(chapterNum, levelNum);
        // Each solution number picks the child named "EmptyHeart" plus that number, so solution 2
        // marks EmptyHeart2 as solved.
        foreach (int solution in solutions) {
			UISprite sprite = levelStats.FindChild("EmptyHeart" + solution).GetComponent<UISprite>();
			sprite.spriteName = (isNotesLevel) ? "UI_Icon_Solution_1Note_Solved" : "UI_Icon_Solution_1Heart_Solved";
		}
		
		// The stats stay hidden until the outro of chapter 1 level 3 has been seen, except on
		// absolute level 3 itself. For example, on absolute level 3 with the outro unseen,
		// shouldLockHearts is false and the stats are shown.
		bool hasViewedOutro = playerProgression.HasOutroBeenViewedForLevel(1, 3);
		bool isAbsoluteLevel3 = mSimFlowController.AbsoluteLevelNumber() == 3;
		bool shouldLockHearts = !hasViewedOutro && !isAbsoluteLevel3;
		levelStats.gameObject.SetActive(!shouldLockHearts);
	}
}
