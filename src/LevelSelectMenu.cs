/*
 * Builds the level select screen for one chapter, which must be set before Start runs. It titles
 * the screen, adds one cell per level to the grid, and locks the cells past the unlocked count.
 * Unlocked cells are given their heart solutions. It then shows the total number of solutions
 * across the unlocked levels and lays out the grid.
 */
using UnityEngine;

public class LevelSelectMenu : MonoBehaviour {
	public GameObject levelSelectCell;
	public UIGrid grid;
	public UILabel heartRatio;
	
	public int chapter { get; set; }
	
	void Start() {
		name = "LevelSelectMenu";
		string subtitleKey = "[CHAPTER_SUBTITLE_" + chapter + "]";
		
		transform.FindChild("Title").GetComponent<UILabel>().text = EMStringHelper.LocalizeWithFormat("[CHAPTER_N]", chapter);
		transform.FindChild("Subtitle").GetComponent<UILabel>().text = EMStringHelper.LocalizeWithFormat(subtitleKey);
		
		PlayerProgression playerProgression = EMGame.mainGame.GetComponent<GameData>().playerProgression;
		for (int i=0; i<ChapterProgression.NumLevels; i++ ) {			
			GameObject go = NGUITools.AddChild(grid.gameObject, levelSelectCell);
			LevelSelectCell cell = go.GetComponent<LevelSelectCell>();
			cell.label.text = "" + (i+1);
			cell.levelNum = i+1;
			cell.chapterNum = chapter;
			// The index is zero-based, so with 3 levels unlocked, cells 1 to 3 are unlocked and
			// the rest are locked.
			if (i >= playerProgression.NumLevelsUnlocked(chapter)) {
				cell.locked = true;
			} else {
				cell.heartSolutions = playerProgression.HeartSolutionsForLevel(chapter, i+1);
			}
		}
		
		int numUnlocked = playerProgression.NumLevelsUnlocked(chapter);
		int totalHeartSolutions = 0;
		for (int i = 0; i < numUnlocked; i++) {
			totalHeartSolutions += playerProgression.HeartSolutionsForLevel(chapter, i+1).Count;
		}
		
		heartRatio.text = "" + totalHeartSolutions;
		// Reposition lays out the cells that were added as children in the loop above.
		grid.Reposition();
	}
	
	void OnMenuButtonPressed() {
		SoundManager.mainSoundManager.PostEvent("playSelect");
		GameObject popupMenu = EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("LobbyPopupMenu");
		LobbyPopupMenu popupMenuScript = popupMenu.GetComponent<LobbyPopupMenu>();
		// Marks the lobby popup so that its back action closes this level select screen.
		popupMenuScript.backAction = LobbyPopupMenu.LobbyPopupMenuBackAction.CloseLevelSelect;
	}
}
