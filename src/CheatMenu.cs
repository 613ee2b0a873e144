/*
 * Button handlers for a menu that moves through the menu stack or changes the player progression
 * held on the main game's GameData component.
 */
using UnityEngine;

public class CheatMenu : MonoBehaviour {
	private void OnBackPressed()
	{
		EMGame.mainGame.GetComponent<EMMenuStack>().GoBack();
	}
	
	private void OnClosePressed()
	{
		EMGame.mainGame.GetComponent<EMMenuStack>().CloseAllMenus();
	}
	
	private void OnUnlockAllLevelsPressed()
	{
		PlayerProgression playerProgression = EMGame.mainGame.GetComponent<GameData>().playerProgression;
		
		// Unlocks chapters 2 to 4 and registers levels 1 to 4 as complete with the arguments 25
		// and 0, then broadcasts CHAPTERS_UNLOCKED with no payload.
		playerProgression.UnlockChapter(2);
		playerProgression.UnlockChapter(3);
		playerProgression.UnlockChapter(4);
        
        playerProgression.RegisterLevelComplete(1, 25, 0);
        playerProgression.RegisterLevelComplete(2, 25, 0);
        playerProgression.RegisterLevelComplete(3, 25, 0);
        playerProgression.RegisterLevelComplete(4, 25, 0);

		EMEventDispatcher.instance.FireEvent("CHAPTERS_UNLOCKED", null);
	}
	
	private void OnPlus10HintsPressed()
	{
		EMGame.mainGame.GetComponent<GameData>().playerProgression.hints += 10;
	}
	
	private void OnClearGamePressed()
	{
		// Replacing the progression object drops all progress held in it before the TitleMenu
		// scene loads.
		EMGame.mainGame.GetComponent<GameData>().playerProgression = new PlayerProgression();
		EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition("TitleMenu");
	}
}
