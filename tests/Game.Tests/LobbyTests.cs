/*
 * Drives the lobby through its real screens. Each test boots to the title and reaches the Lobby
 * scene, presses chapter buttons and level cells by object path, then checks the labels, sprites
 * and colliders that the level select builds. Progression is set up through Progression() before a
 * chapter opens, because the cells are built from it. ToLobby must come first in any test that
 * presses a chapter, and most tests end by asserting that the engine logged no errors.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LobbyTests : LevelTest
{

	private void ToLobby()
	{
		BootToTitle();
		Progression().RegisterIntroViewedForLevel(1, 1); // the tutorial seen
		Press("TitleMenu", "OnPlayPressed");
		// Three seconds of frames cover the scene change, and the assert fails if the Lobby has
		// not loaded by then.
		Engine.RunSeconds(3f);
		Assert.Equal("Lobby", Application.loadedLevelName);
	}

	private static List<GameObject> Cells()
	{
		// The path matches the clones of the cell prefab under the grid, and the tests take the
		// list order as the level order, with cell 0 as level 1.
		return Engine.FindAll("LevelSelectMenu/Grid/LevelSelectCell(Clone)", false);
	}

	private static bool Shown(GameObject parent, string path)
	{
		// Reads activeInHierarchy, so a child hidden by any inactive parent reads false; a missing
		// path makes transform.Find return null and the .gameObject access then throws.
		return parent.transform.Find(path).gameObject.activeInHierarchy;
	}

	[Fact]
	public void EnteringAChapterBuildsItsLevelSelectFromTheProgression()
	{
		ToLobby();
		// Levels 1 to 3 are completed with 1, 2 and 3 hearts, and only level 3's outro is viewed.
		// So cell 2 gets the check and cell 1 does not, cell 3 (level 4) is playable with its
		// collider on, and cell 4 is locked with its collider off.
		Progression().RegisterLevelComplete(1, 1, 1);
		Progression().RegisterLevelComplete(1, 2, 2);
		Progression().RegisterLevelComplete(1, 3, 3);
		Progression().RegisterOutroViewedForLevel(1, 3);
		Press("Level_1", "OnClick");

		List<GameObject> cells = Cells();
		Assert.Equal(25, cells.Count);
		Assert.Equal("Chapter 1", Find("LevelSelectMenu/Title").GetComponent<UILabel>().text);
		Assert.Equal("3", Find("LevelSelectMenu/HeartRatio").GetComponent<UILabel>().text);
		Assert.True(Shown(cells[0], "Unlocked/Hearts/FullHeart1") && !Shown(cells[0], "Unlocked/Hearts/EmptyHeart1") && Shown(cells[0], "Unlocked/Hearts/EmptyHeart2"));
		Assert.True(Shown(cells[1], "Unlocked/Hearts/FullHeart2") && !Shown(cells[1], "Unlocked/Check"));
		Assert.True(Shown(cells[2], "Unlocked/Hearts/FullHeart3") && Shown(cells[2], "Unlocked/Check"));
		Assert.True(Shown(cells[3], "Unlocked/Hearts/EmptyHeart1") && cells[3].GetComponent<Collider>().enabled);
		Assert.True(Shown(cells[4], "Locked") && !Shown(cells[4], "Unlocked") && !cells[4].GetComponent<Collider>().enabled);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ALockedChapterOpensOnceChaptersUnlockedIsFired()
	{
		ToLobby();
		// Chapter 1 is open from the start and chapter 4 is not, and pressing the locked chapter
		// opens no level select.
		Assert.Null(Find("Level_1/Locked"));
		Assert.NotNull(Find("Level_4/Locked"));
		Press("Level_4", "OnClick");
		Assert.Null(Find("LevelSelectMenu"));

		// The lock on the lobby's button is checked only after the CHAPTERS_UNLOCKED event has
		// been fired, following the progression change.
		Progression().UnlockChapter(4);
		EMEventDispatcher.instance.FireEvent("CHAPTERS_UNLOCKED", null);
		Assert.Null(Find("Level_4/Locked"));
		Press("Level_4", "OnClick");
		// One frame lets the level select build before its title is read.
		Engine.Step();
		Assert.Equal("Chapter 4", Find("LevelSelectMenu/Title").GetComponent<UILabel>().text);
		// Chapter 4's odd cells count notes instead of hearts.
		Assert.Equal("UI_Level_CheckFrame_Note_Complete", Cells()[0].transform.Find("Unlocked/Hearts/FullHeart1").GetComponent<UISprite>().spriteName);
	}

	[Fact]
	public void LevelsOneAndTwoAreTheTutorialsUntilTheLevelThreeOutro()
	{
		ToLobby();
		// Level 3 is completed but its outro is not viewed, and its cell shows no hearts.
		Progression().RegisterLevelComplete(1, 3, 2);
		Press("Level_1", "OnClick");
		Assert.False(Shown(Cells()[2], "Unlocked/Hearts"));

		// Each pass pairs a level name with the cell clicked. Cells 0 and 1 load the two tutorials
		// until the outro is registered before pass 2; after that cell 0 loads Level_001 and cell
		// 3 loads Level_004.
		string[] expected = { "Level_T001", "Level_T002", "Level_001", "Level_004" };
		int[] cells = { 0, 1, 0, 3 };
		for (int i = 0; i < expected.Length; i++)
		{
			if (i == 2)
			{
				Progression().RegisterOutroViewedForLevel(1, 3);
			}
			// A tiny layout is written under the expected name before the click. After checking
			// the loaded scene, the pass goes back to the Lobby and reopens chapter 1, so the next
			// pass starts from a fresh level select.
			Write(expected[i], ".K . S");
			Cells()[cells[i]].SendMessage("OnClick");
			Engine.RunSeconds(2f);
			Assert.Equal(expected[i], Application.loadedLevelName);
			EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition("Lobby");
			Engine.RunSeconds(2f);
			Press("Level_1", "OnClick");
		}
	}

	[Fact]
	public void ThePopupGoesBackToTheChaptersFromALevelSelectAndToTheTitleFromTheChapters()
	{
		ToLobby();
		Press("Level_1", "OnClick");
		Engine.Step();
		// Opened from the level select, the popup's back button leads to the chapters; opened from
		// the chapter view, the same popup leads to the title.
		Press("LevelSelectMenu/MenuButton", "OnClick");
		Engine.Step();
		Assert.Equal("To chapters", Find("LobbyPopupMenu/ButtonBack/Label").GetComponent<UILabel>().text);
		// Achievements opened from the popup close back to it, and the popup's back button still
		// works afterwards.
		Press("LobbyPopupMenu/ButtonAchievements", "OnClick");
		Press("AchievementsMenu/ButtonBack", "OnClick");
		Assert.Null(Find("AchievementsMenu"));
		Press("LobbyPopupMenu/ButtonBack", "OnClick");
		Assert.Null(Find("LevelSelectMenu"));
		Assert.Null(Find("LobbyPopupMenu"));

		Press("UI Root/MenuButton", "OnClick");
		Engine.Step();
		Assert.Equal("To title", Find("LobbyPopupMenu/ButtonBack/Label").GetComponent<UILabel>().text);
		Press("LobbyPopupMenu/ButtonResume", "OnClick");
		Assert.Null(Find("LobbyPopupMenu"));
		Press("UI Root/MenuButton", "OnClick");
		// The back button is pressed in the same frame the popup opens, so the popup must be
		// usable without an extra step.
		Press("LobbyPopupMenu/ButtonBack", "OnClick");
		Engine.RunSeconds(2f);
		Assert.Equal("TitleMenu", Application.loadedLevelName);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void CustomTransitionsScrollToAChapterOrToTheCredits()
	{
		BootToTitle();
		// Starts from the title rather than the Lobby, because the custom transition itself loads
		// the lobby, scrolls the chapter strip and opens chapter 3's level select.
		Progression().UnlockChapter(3);
		EMSceneTransitioner transitioner = EMGame.mainGame.GetComponent<EMSceneTransitioner>();
		transitioner.Transition("custom:levelselect:3");
		Engine.RunSeconds(3f);
		Assert.Equal(-2272f, Find("UI Root/Chapters").transform.localPosition.x);
		Assert.Equal("Chapter 3", Find("LevelSelectMenu/Title").GetComponent<UILabel>().text);

		transitioner.Transition("custom:credits");
		Engine.RunSeconds(3f);
		// The strip's x position shows where it scrolled: the credits sit further left than
		// chapter 3, and they open no level select.
		Assert.Equal(-4544f, Find("UI Root/Chapters").transform.localPosition.x);
		Assert.Null(Find("LevelSelectMenu"));
		Press("CreditsMenu/ButtonBack", "OnClick");
		Assert.Null(Find("CreditsMenu"));
		Assert.Empty(Engine.errors);
	}
}
