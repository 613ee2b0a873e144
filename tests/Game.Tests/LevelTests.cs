/*
 * Plays small built levels through the level UI: solving one end to end with progress kept across
 * a relaunch, skipping the finish animation, failing by a fall or a capture, resetting, dropping
 * dragged tiles, blocking drags from a cinematic, and the hint button's outcomes. Maps use the
 * LevelTest cell format with (0,0) at the bottom left, and positions are read back as cells with
 * Cell.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LevelTests : LevelTest
{
	// The arrow dragged from (4,1) to (2,2) turns the white robot down onto its stop tile after
	// it took the heart; the black robot walks straight onto its own.
	private static readonly string[] Solvable = { ".W .H . . .", ". . S . v", ".K . . S ." };

	/// <summary>
	/// Sends press, a drag by (dx, dy) and release straight to the tile, with no frame stepped
	/// between them.
	/// </summary>
	private static void Drag(string tile, float dx, float dy)
	{
		GameObject go = Find(tile);
		go.SendMessage("OnPress", true);
		go.SendMessage("OnDrag", new Vector2(dx, dy));
		go.SendMessage("OnPress", false);
	}

	[Fact]
	public void ALevelIsSolvedEndToEnd()
	{
		Load("Level_003", Solvable);
		Write("Level_004", ".K S");
		// The arrow at (512, 128) moves to (262, 258), whose nearest cell is (2, 2).
		Drag("TILE_arrow_down", -250, 130);
		Assert.Equal((2, 2), Cell("TILE_arrow_down"));

		Press("LevelUI/ButtonPlay", "OnClick");
		Engine.RunSeconds(8f);

		// One heart solution is stored, level 4 opens in chapter 1, and the complete menu marks
		// the first heart solved and the second not.
		Assert.Equal(new List<int> { 1 }, progression.HeartSolutionsForLevel(1, 3));
		Assert.Equal(4, progression.NumLevelsUnlocked(1));
		Assert.True(progression.IsAchievementUnlocked(AchievementInfo.Achievement.OwnerOfALonelyHeart));
		Assert.Equal("UI_Icon_Solution_1Heart_Solved", Find("LevelCompleteMenu/Heart1").GetComponent<UISprite>().spriteName);
		Assert.Equal("UI_Icon_Solution_1Heart_Unsolved", Find("LevelCompleteMenu/Heart2").GetComponent<UISprite>().spriteName);
		Assert.NotNull(Find("LevelCompleteMenu/NewSolution"));
		Assert.Empty(Engine.errors);
		// A tap ends the heart animation, leaving the first heart at full scale.
		TapTwoFrames();
		Assert.Equal(Vector3.one, Find("LevelCompleteMenu/Heart1").transform.localScale);

		Press("LevelCompleteMenu/ButtonNext", "OnClick");
		Engine.RunSeconds(3f);
		Assert.Equal("Level_004", Application.loadedLevelName);

		// Progress survives a quit and relaunch from the same save folder.
		Quit();
		BootToTitle();
		Assert.Equal(new List<int> { 1 }, progression.HeartSolutionsForLevel(1, 3));
		Assert.Equal(4, progression.NumLevelsUnlocked(1));
	}

	private static void TapTwoFrames()
	{
		Engine.Touch();
		Engine.Step();
		Engine.Step();
	}

	[Fact]
	public void ATapSkipsTheFinishAnimationToTheMenuOnlyOnce()
	{
		Load("Level_003", Solvable);
		Drag("TILE_arrow_down", -250, 130);
		Press("LevelUI/ButtonPlay", "OnClick");
		// Steps at most 600 frames, stopping once the finish starts and dialogs are no longer
		// safe.
		for (int i = 0; i < 600 && sim.AreDialogsSafe(); i++)
		{
			Engine.Step();
		}
		// The first tap brings the complete menu; a second tap a second later leaves the heart at
		// full scale.
		TapTwoFrames();
		Assert.NotNull(Find("LevelCompleteMenu"));
		Engine.RunSeconds(1f);
		TapTwoFrames();
		Assert.Equal(Vector3.one, Find("LevelCompleteMenu/Heart1").transform.localScale);
		Assert.Empty(Engine.errors);
	}

	[Theory]
	[InlineData(".K o .|SW . .")]
	[InlineData(".K . .G|SW . .")]
	public void AKeyRobotFallingOrCapturedLamentsAndTheLevelIsNotFinished(string map)
	{
		Load("Level_003", map.Split('|'));
		Press("LevelUI", "OnPlayPressed");
		Engine.RunSeconds(5f);

		Assert.True(Find("ROBOT_black").GetComponent<Robot>().hasBeenDisabled);
		Assert.True(sim.lamented);
		Assert.Equal(Robot.RobotAnimation.Lament, Find("ROBOT_white").GetComponent<Robot>().currentAnimation);
		// The level is not finished: no complete menu, and chapter 1 keeps one level unlocked.
		Assert.Null(Find("LevelCompleteMenu"));
		Assert.Equal(1, progression.NumLevelsUnlocked(1));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ResetPutsTheLevelBackButKeepsThePlacedTiles()
	{
		// With the arrow placed at (2,2), the robot cracks the glass, flips the switch, takes the
		// heart and pushes the battery into its slot, which closes the hole it then crosses.
		Load("Level_003", "x x . .H .B b o .", ".K g s x", "x x x >");
		// From (384, 0) the arrow moves by (-128, 256) to (256, 256), cell (2, 2), above the
		// switch.
		Drag("TILE_arrow_right", -128, 256);
		Press("LevelUI", "OnPlayPressed");
		Engine.RunSeconds(8f);
		Assert.Equal((7, 2), Cell("ROBOT_black"));
		// Changed tiles are found by their new names: the cracked glass, the flipped switch and
		// the hole turned force field.
		Assert.NotNull(Find("TILE_glasscracked/Cracked"));
		Assert.NotNull(Find("TILE_switch_ur2"));
		Assert.Null(Find("heart"));
		Assert.Null(Find("battery"));
		Assert.NotNull(Find("TILE_forcefield/ForceField"));

		// Reset restores robot, glass, switch, heart, battery and slot, but the dragged arrow
		// stays at (2,2).
		Press("LevelUI", "OnResetPressed");
		Assert.Equal((0, 1), Cell("ROBOT_black"));
		Assert.NotNull(Find("TILE_glass/Glass"));
		Assert.Null(Find("TILE_glass/Cracked"));
		Assert.NotNull(Find("TILE_switch_ur1"));
		Assert.NotNull(Find("heart"));
		Assert.Equal((4, 2), Cell("battery"));
		Assert.NotNull(Find("TILE_batteryslot"));
		Assert.Null(Find("TILE_hole/ForceField"));
		Assert.Equal((2, 2), Cell("TILE_arrow_right"));
		Assert.Equal("UI_Button_Play", Find("LevelUI/ButtonPlay").GetComponent<UISprite>().spriteName);

		// The same run again; pressing Play while it runs stops and resets it too.
		Press("LevelUI", "OnPlayPressed");
		Engine.RunSeconds(8f);
		Assert.Equal((7, 2), Cell("ROBOT_black"));
		Press("LevelUI", "OnPlayPressed");
		Assert.Equal((0, 1), Cell("ROBOT_black"));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ATileLandsOnTheNearestFreeFloorCellOrGoesBack()
	{
		// Black robot at (0,0), hole at (2,0), stop at (3,0) and the arrow at (5,0).
		Load("Level_003", ".K . o S . v");
		// 640 - 200 = 440 is cell 3.44; cell 3 holds the stop, so the arrow takes the nearest free
		// floor, cell 4.
		Drag("TILE_arrow_down", -200, 0);
		Assert.Equal((4, 0), Cell("TILE_arrow_down"));
		// Dropped on the stop, on the hole, which is no floor, or above the map, the arrow goes
		// back to (4,0).
		Drag("TILE_arrow_down", -128, 0);
		Assert.Equal((4, 0), Cell("TILE_arrow_down"));
		Drag("TILE_arrow_down", -256, 0);
		Assert.Equal((4, 0), Cell("TILE_arrow_down"));
		Drag("TILE_arrow_down", 0, 300);
		Assert.Equal((4, 0), Cell("TILE_arrow_down"));

		// Once the level runs, drags are ignored, even onto the free (5,0).
		Press("LevelUI", "OnPlayPressed");
		Drag("TILE_arrow_down", 128, 0);
		Assert.Equal((4, 0), Cell("TILE_arrow_down"));
	}

	[Fact]
	public void NoTileIsDraggedWhileACinematicPreventsIt()
	{
		Load("Level_003", ".K . o S . v");
		CinematicManager cinematics = EMGame.mainGame.GetComponent<CinematicManager>();
		// While PREVENT_DRAG is set the arrow stays at (5,0); clearing it with null lets the same
		// drag land on (4,0).
		cinematics.SetCinematicControlVariable("PREVENT_DRAG", "true");
		Drag("TILE_arrow_down", -128, 0);
		Assert.Equal((5, 0), Cell("TILE_arrow_down"));
		cinematics.SetCinematicControlVariable("PREVENT_DRAG", null);
		Drag("TILE_arrow_down", -128, 0);
		Assert.Equal((4, 0), Cell("TILE_arrow_down"));
	}

	[Fact]
	public void TheHintButtonShowsABoughtHintOffersOneOrOpensTheShop()
	{
		Load("Level_003", ".K . S");
		// With no hints the shop opens; with two, a confirmation shows the count and OK spends
		// one, unlocks the hint for chapter 1 level 3 and shows it.
		progression.hints = 0;
		Press("LevelUI", "OnHintPressed");
		Assert.NotNull(Find("HintShopMenu"));
		Assert.False(sim.IsHintDisplayVisible());
		EMGame.mainGame.GetComponent<EMMenuStack>().CloseAllMenus();

		progression.hints = 2;
		Press("LevelUI", "OnHintPressed");
		Assert.Equal("Hints available: 2", Find("HintConfirmationDialog/HintsAvailable").GetComponent<UILabel>().text);
		Assert.False(sim.IsHintDisplayVisible());
		Press("HintConfirmationDialog/button_ok", "OnClick");
		Assert.Equal(1, progression.hints);
		Assert.True(progression.IsHintUnlockedForLevel(1, 3));
		Assert.True(sim.IsHintDisplayVisible());

		// Once bought, the button only toggles the hint display, with no dialog and no cost.
		Press("LevelUI", "OnHintPressed");
		Assert.False(sim.IsHintDisplayVisible());
		Press("LevelUI", "OnHintPressed");
		Assert.True(sim.IsHintDisplayVisible());
		Assert.Null(Find("HintConfirmationDialog"));
		Assert.Equal(1, progression.hints);
		Assert.Empty(Engine.errors);
	}
}
