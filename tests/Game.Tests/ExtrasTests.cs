/*
 * Covers features beside the puzzles: achievement toasts and reports, achievements imported from a
 * saved snapshot, the achievements menu, the reminder notification scheduled on pause, and the
 * cheat menu. Engine log lines are collected in mLines, since reports and notifications are
 * checked only through the text they log.
 */
using System.Collections.Generic;
using Facebook.MiniJSON;
using UnityEngine;
using Xunit;

public class ExtrasTests : GameTest
{
	private readonly List<string> mLines = new List<string>();

	public ExtrasTests()
	{
		// Unhooked in Dispose before the base reset, so the engine stops writing to this test's
		// list.
		Engine.logged += mLines.Add;
	}

	public override void Dispose()
	{
		Engine.logged -= mLines.Add;
		base.Dispose();
	}

	private static string ToastName()
	{
		return Find("AchievementCell(Clone)/Name").GetComponent<UILabel>().text;
	}

	[Fact]
	public void AchievementsUnlockedTogetherAreShownOneAfterTheOtherAndReported()
	{
		BootToTitle();
		Progression().UnlockAchievement(AchievementInfo.Achievement.Duet);
		Progression().UnlockAchievement(AchievementInfo.Achievement.ShortCircuit);
		// The repeated Duet unlock adds no toast: one toast shows at a time for about 3.5 s, and
		// after two of them none is left.
		Progression().UnlockAchievement(AchievementInfo.Achievement.Duet);
		Engine.RunFrames(2);
		Assert.Single(Engine.FindAll("AchievementCell(Clone)", false));
		Assert.Equal("Duet", ToastName());
		Assert.Contains("Google Play Games: achievement rnlt.achievement.Duet 100", mLines);
		Assert.Contains("Google Play Games: achievement rnlt.achievement.ShortCircuit 100", mLines);

		Engine.RunSeconds(3.5f);
		Assert.Single(Engine.FindAll("AchievementCell(Clone)", false));
		Assert.Equal("Short Circuit", ToastName());
		Engine.RunSeconds(3.5f);
		Assert.Null(Find("AchievementCell(Clone)"));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AchievementsImportedFromASnapshotAreReported()
	{
		BootToTitle();
		// The achievements field is a bit mask indexed by the enum; only the Arrowed and Duet bits
		// are set, so those two are reported and SmoothMove is not.
		string snapshot = Json.Serialize(new Dictionary<string, object> {
			{ "hints", 5 }, { "extrasUnlocked", false }, { "robot1Pronoun", 0 }, { "robot2Pronoun", 0 },
			{ "robot1Name", "Ada" }, { "robot2Name", "Bob" }, { "notificationsEnabled", true },
			{ "chapters", new Dictionary<string, object> { { "1", "" } } },
			{ "achievements", (1 << (int)AchievementInfo.Achievement.Arrowed) | (1 << (int)AchievementInfo.Achievement.Duet) } });
		// The snapshot goes in as a JSON string under privateSnapshot, inside a one-item list.
		new GameStateDecoder().DecodeSnapshots(new List<object> { Json.Serialize(new Dictionary<string, object> { { "privateSnapshot", snapshot } }) }, true);
		Engine.RunFrames(2);
		Assert.Contains("Google Play Games: achievement rnlt.achievement.Arrowed 100", mLines);
		Assert.Contains("Google Play Games: achievement rnlt.achievement.Duet 100", mLines);
		Assert.DoesNotContain("Google Play Games: achievement rnlt.achievement.SmoothMove 100", mLines);
	}

	[Fact]
	public void TheAchievementsMenuShowsWhichAchievementsAreUnlocked()
	{
		BootToTitle();
		Progression().UnlockAchievement(AchievementInfo.Achievement.OwnerOfALonelyHeart);
		EMGame.mainGame.SendMessage("ShowMenu", "AchievementsMenu");
		Engine.Step();
		Transform grid = Find("AchievementsMenu/Grid").transform;
		// The menu holds 27 cells whose child index equals the achievement's enum value; an
		// unlocked one shows the complete icon, a locked one its own icon.
		Assert.Equal(27, grid.childCount);
		AchievementCellPopup owner = grid.GetChild((int)AchievementInfo.Achievement.OwnerOfALonelyHeart).GetComponent<AchievementCellPopup>();
		Assert.Equal("Owner Of A Lonely Heart", owner.nameLabel.text);
		Assert.Equal("UI_Icon_Achievement_Complete", owner.icon.spriteName);
		Assert.Equal("UI_Icon_Achievement_Duet", grid.GetChild((int)AchievementInfo.Achievement.Duet).GetComponent<AchievementCellPopup>().icon.spriteName);
	}

	/// <summary>
	/// 345600 s is 4 days (345600 / 86400), and the message carries both robot names.
	/// </summary>
	private const string Scheduled = "Notification LOCAL_NOTIFICATION scheduled in 345600 s: Ada and Bob miss you!";
	private const string Cancelled = "Notification LOCAL_NOTIFICATION cancelled";

	[Fact]
	public void TheNotificationIsScheduledOnPauseTakenBackOnResumeAndKeptWithTheSave()
	{
		BootToTitle();
		// Without robot names, pausing schedules nothing.
		Engine.Pause(true);
		Assert.DoesNotContain(mLines, line => line.StartsWith("Notification LOCAL_NOTIFICATION scheduled"));

		Progression().robot1Name = "Ada";
		Progression().robot2Name = "Bob";
		Engine.Pause(true);
		Assert.Contains(Scheduled, mLines);
		Engine.Pause(false);
		Assert.Contains(Cancelled, mLines);

		mLines.Clear();
		// Pausing schedules the notice again; after it is saved, the relaunch cancels it during
		// boot.
		Engine.Pause(true);
		EMGame.mainGame.GetComponent<SaveManager>().Save();
		Quit();
		BootToTitle();
		Assert.Contains(Cancelled, mLines);
	}

	[Fact]
	public void TheNotificationIsScheduledOnlyWithNotificationsTurnedOn()
	{
		BootToTitle();
		Progression().robot1Name = "Ada";
		Progression().robot2Name = "Bob";
		Engine.Pause(true);
		Assert.Contains(Scheduled, mLines);
		Engine.Pause(false);
		mLines.Clear();
		// With notifications off, the next pause schedules nothing.
		Progression().notificationsEnabled = false;
		Engine.Pause(true);
		Assert.DoesNotContain(Scheduled, mLines);
	}

	[Fact]
	public void TheCheatMenuUnlocksEverything()
	{
		BootToTitle();
		EMGame.mainGame.SendMessage("ShowMenu", "CheatMenu");
		Engine.Step();
		Press("CheatMenu/ButtonUnlockAll", "OnClick");
		Press("CheatMenu/ButtonPlus10Hints", "OnClick");
		Assert.True(Progression().IsChapterUnlocked(4));
		Assert.Equal(25, Progression().NumLevelsUnlocked(3));
		// One +10 press on a fresh save reads 13, and unlocking all opens chapter 4 and all 25
		// levels of chapter 3.
		Assert.Equal(13, Progression().hints);
		Press("CheatMenu/ButtonClose", "OnClick");
		Assert.Null(Find("CheatMenu"));
	}
}
