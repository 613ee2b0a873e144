/*
 * Drives the game's cinematics through small built levels and checks what the dialog label shows,
 * which UI is held back, where cinematic-controlled robots end up and when an intro is recorded as
 * viewed. Each test builds its level with Write or Load, whose map cells tag robots and tiles with
 * #id (hidden at start) or @id (shown) so the cinematics can drive them. It then presses buttons,
 * runs the engine for fixed seconds and ends by checking that the engine logged no errors.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CinematicTests : LevelTest
{
	/// <summary>
	/// Returns null when no dialog label exists, so a test can assert that no dialog is up.
	/// </summary>
	private static string StewartSays()
	{
		GameObject text = Find("StewartDialog/Text");
		return text != null ? text.GetComponent<UILabel>().text : null;
	}

	/// <summary>
	/// Turns a world position into a map cell, each cell being 128 units: a robot at (512, 128)
	/// reads as (4, 1).
	/// </summary>
	private static (int, int) At(GameObject go)
	{
		return (Mathf.RoundToInt(go.transform.position.x / 128f), Mathf.RoundToInt(go.transform.position.y / 128f));
	}

	[Fact]
	public void TheTutorialLeadsANewPlayerFromTheLobbyIntoItsFirstDemoRound()
	{
		// The gray robots come down from the teleporters, and the arrows turn them to the stops.
		Write("Level_T001", "1@teleporter_left . . . . 1@teleporter_right", ". . . . . .",
			">#arrow_left S#stop_left . . S#stop_right <#arrow_right",
			".Y#robot_gray_1 .Y#robot_gray_2 .K#robot_black .W#robot_white .Y#robot_gray_3 .Y#robot_gray_4");
		BootToTitle();
		Press("TitleMenu", "OnPlayPressed");
		Engine.RunSeconds(3f);
		// The tutorial's first line is up right after Play, and the menu button stays hidden while
		// it shows.
		Assert.Equal("[TEXT_000_01_XX]", StewartSays());
		Assert.Null(Find("UI Root/MenuButton"));

		Press("StewartDialog/button_ok", "OnClick");
		Engine.RunSeconds(0.1f);
		// After OK, the tutorial arrow sits on the Level_1 button and the menu button is back.
		Assert.Equal(Find("Level_1").transform.position, Find("UI Root/TutorialArrow").transform.position);
		Assert.NotNull(Find("UI Root/MenuButton"));
		Press("Level_1", "OnClick");
		Engine.Step();
		Assert.Null(Find("LevelSelectMenu/MenuButton"));
		// The first level cell of the select menu leads into Level_T001.
		Engine.FindAll("LevelSelectMenu/Grid/LevelSelectCell(Clone)", false)[0].SendMessage("OnClick");
		Engine.RunSeconds(3f);

		Assert.Equal("Level_T001", Application.loadedLevelName);
		Assert.Equal("[TEXT_001_01_XX]", StewartSays());
		// The gray robots and the stop tiles carry # in the map, so they stay hidden until the
		// cinematic brings them in.
		Assert.Null(Find("ROBOT_gray"));
		Assert.Null(Find("TILE_stop"));
		Press("StewartDialog/button_ok", "OnClick");
		Engine.RunSeconds(8f);

		// The true flag lets the list hold the inactive third gray robot; the first two have
		// reached the stops at (1,1) and (4,1), where the arrows beside them turned them.
		List<GameObject> grays = Engine.FindAll("ROBOT_gray", true);
		Assert.Equal((1, 1), At(grays[0]));
		Assert.Equal((4, 1), At(grays[1]));
		Assert.False(grays[2].activeSelf);
		// The second round has begun: the black robot comes in.
		Assert.NotNull(Find("ROBOT_black"));
		// The tutorial round does not mark chapter 1 level 1's intro as viewed.
		Assert.False(progression.HasIntroBeenViewedForLevel(1, 1));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AnIntroIsPlayedOnceAndThenRecordedButNotAfterARestart()
	{
		// The tests pair Level_076 with chapter 4 level 1, whose intro line shows on first entry.
		Load("Level_076", ".K . S");
		progression.UnlockChapter(4);
		Assert.Equal("[TEXT_076_01_XX]", StewartSays());
		Press("LevelUI", "OnMenuPressed");
		// A restart from the popup menu reloads the level without the intro and without recording
		// it.
		Press("LevelPopupMenu/ButtonRestart", "OnClick");
		Engine.RunSeconds(3f);
		Assert.Null(StewartSays());
		Assert.False(progression.HasIntroBeenViewedForLevel(4, 1));

		EMSceneTransitioner transitioner = EMGame.mainGame.GetComponent<EMSceneTransitioner>();
		// Entering the level anew plays the intro again; only the OK press records it, and the
		// next entry skips it.
		transitioner.Transition("Level_076");
		Engine.RunSeconds(3f);
		Assert.Equal("[TEXT_076_01_XX]", StewartSays());
		Press("StewartDialog/button_ok", "OnClick");
		Assert.True(progression.HasIntroBeenViewedForLevel(4, 1));

		transitioner.Transition("Level_076");
		Engine.RunSeconds(3f);
		Assert.Null(StewartSays());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AControlVariableHoldsTheHudBackUntilTheCinematicStops()
	{
		Load("Level_026", ".K . S");
		Assert.Equal("[TEXT_026_01_XX]", StewartSays());
		// While the intro cinematic runs, Play and Menu are both ignored: the simulation stays
		// unstarted and no popup opens.
		Press("LevelUI", "OnPlayPressed");
		Press("LevelUI", "OnMenuPressed");
		Assert.False(sim.started);
		Assert.Null(Find("LevelPopupMenu"));

		// Stopping every cinematic frees the HUD, yet the stopped intro of chapter 2 level 1 is
		// not recorded as viewed.
		EMGame.mainGame.GetComponent<CinematicManager>().StopAllCinematics();
		Press("LevelUI", "OnPlayPressed");
		Assert.True(sim.started);
		Assert.False(progression.HasIntroBeenViewedForLevel(2, 1));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void TheNextLevelEnteredAfterTheTutorialPlaysItsIntro()
	{
		Write("Level_T001", ".K . S");
		Write("Level_026", ".K . S");
		BootToTitle();
		Press("TitleMenu", "OnPlayPressed");
		Engine.RunSeconds(3f);
		// Each Press steps one frame, so OK, the Level_1 button and the first cell follow with no
		// extra wait.
		Press("StewartDialog/button_ok", "OnClick");
		Press("Level_1", "OnClick");
		Engine.FindAll("LevelSelectMenu/Grid/LevelSelectCell(Clone)", false)[0].SendMessage("OnClick");
		Engine.RunSeconds(3f);
		Assert.Equal("[TEXT_001_01_XX]", StewartSays());

		// The tutorial ends, and chapter 2 is entered.
		EMGame.mainGame.GetComponent<CinematicManager>().StopAllCinematics();
		// Level_026 opens chapter 2, and its intro plays though the tutorial ended by stopping
		// cinematics.
		EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition("Level_026");
		Engine.RunSeconds(3f);
		Assert.Equal("[TEXT_026_01_XX]", StewartSays());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void GuardsWalkInUnderStewartsNonBlockingDialog()
	{
		// The key robots start shown on the top-row teleporters beside red stops; all guards are
		// hidden on rows 2 and 1, with teleporters on the bottom row.
		Load("Level_075", "1K@robot_black r . 1W@robot_white r .", ". . . . . .", ". .G#robot_edward .G#robot_guard_1 . . .",
			".G#robot_guard_2 .G#robot_guard_3 .G#robot_guard_4 .G#robot_guard_5 .G#robot_guard_6 .G#robot_guard_7",
			". 1@teleporter_left . . 1@teleporter_right .");
		Engine.RunSeconds(5f);
		Press("LevelUI", "OnPlayPressed");
		Engine.RunSeconds(8f);
		// The second dialog line is up while the guards move, and the first two red robots found
		// stand at both ends of row 2.
		Assert.Equal("[TEXT_075_02_XX]", StewartSays());
		List<GameObject> guards = Engine.FindAll("ROBOT_red", true);
		Assert.Equal((0, 2), At(guards[0]));
		Assert.Equal((5, 2), At(guards[1]));
		Assert.Empty(Engine.errors);
	}
}
