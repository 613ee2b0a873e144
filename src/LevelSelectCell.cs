/*
 * Shows one level cell in the level select grid. The menu sets the cell's numbers and either locks
 * it or passes it the level's heart solutions. Unity then calls Start, which swaps in note sprites
 * for some chapter 4 levels. A press works out the level scene's name and loads it, sending the
 * first two levels to tutorial scenes until chapter 1's outro has been seen.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelSelectCell : MonoBehaviour {	
	public UILabel label;
	public UISprite emptyHeart1;
	public UISprite emptyHeart2;
	public UISprite emptyHeart3;
	public UISprite fullHeart1;
	public UISprite fullHeart2;
	public UISprite fullHeart3;
	public UISprite heartContainer;
	public GameObject lockedContainer;
	public GameObject unlockedContainer;
	public GameObject check;
	
	public int levelNum { get; set; }
	public int chapterNum { get; set; }
	/// <summary>
	/// The collider's enabled flag is the stored state, so a locked cell also stops receiving
	/// presses; the setter also swaps the locked and unlocked visuals.
	/// </summary>
	public bool locked {
		get { return !collider.enabled; }
		set {
			lockedContainer.SetActive(value);
			unlockedContainer.SetActive(!value);
			collider.enabled = !value;
		}
	}
	
	/// <summary>
	/// Write-only. Until the outro of chapter 1 level 3 is seen, it hides all hearts and their
	/// container and returns before the check mark is touched.
	/// </summary>
	public List<int> heartSolutions {
		set {
			bool hasViewedOutroForChapter1 = EMGame.mainGame.GetComponent<GameData>().playerProgression.HasOutroBeenViewedForLevel(1, 3);
			if (!hasViewedOutroForChapter1) {
				emptyHeart1.gameObject.SetActive(false);
				fullHeart1.gameObject.SetActive(false);
				emptyHeart2.gameObject.SetActive(false);
				fullHeart2.gameObject.SetActive(false);
				emptyHeart3.gameObject.SetActive(false);
				fullHeart3.gameObject.SetActive(false);
				heartContainer.gameObject.SetActive(false);
				return;
			}
				
			// Only the values 1, 2 and 3 swap an empty heart for a full one; any other value is
			// ignored.
			foreach(int heartSolution in value) {
                if (heartSolution == 1) {
					emptyHeart1.gameObject.SetActive(false);
					fullHeart1.gameObject.SetActive(true);
				} else if (heartSolution == 2) {
					emptyHeart2.gameObject.SetActive(false);
					fullHeart2.gameObject.SetActive(true);
				} else if (heartSolution == 3) {
					emptyHeart3.gameObject.SetActive(false);
					fullHeart3.gameObject.SetActive(true);
				}
			}
			// The check mark appears only when solution 3 is in the list.
			check.SetActive(value != null && value.Contains(3));
		}
	}
	
	void Start() {
		// Chapter 4 cells with odd level numbers show the note frame sprite in place of the
		// full-heart sprite.
		if (chapterNum == 4 && levelNum % 2 == 1) {
			fullHeart1.spriteName = "UI_Level_CheckFrame_Note_Complete";
			fullHeart2.spriteName = "UI_Level_CheckFrame_Note_Complete";
			fullHeart3.spriteName = "UI_Level_CheckFrame_Note_Complete";			
		}
	}
	
	void OnPressed()
	{
		bool hasViewedOutroForChapter1 = EMGame.mainGame.GetComponent<GameData>().playerProgression.HasOutroBeenViewedForLevel(1, 3);
		if (!hasViewedOutroForChapter1) {
			EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("onboard_level_select", "level", levelNum.ToString());
		}
		
		SoundManager.mainSoundManager.PostEvent("playSelect");
		// For example, chapter 1 level 7 gives (0 × NumLevels) + 7 = 7 and the scene name
		// "Level_007".
		int absolutelevelNum = (chapterNum - 1) * ChapterProgression.NumLevels + levelNum;
		string levelName = "Level_" + absolutelevelNum.ToString().PadLeft(3, '0');
		// Absolute levels 1 and 2 load the tutorial scenes T001 and T002 while the outro is
		// unseen; level 1 also restarts cinematic 1 without its intro and outro.
		if (absolutelevelNum == 1 || absolutelevelNum == 2) {
			if (!EMGame.mainGame.GetComponent<GameData>().playerProgression.HasOutroBeenViewedForLevel(1, 3)) {
				if (absolutelevelNum == 1) {
					levelName = "Level_T001";
					EMGame.mainGame.GetComponent<CinematicManager>().RestartCurrentCinematic(1);
					EMGame.mainGame.GetComponent<CinematicManager>().suppressIntroOutro = true;
				} else {
					levelName = "Level_T002";
				}
			}
		}
		EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition(levelName);
	}
}
