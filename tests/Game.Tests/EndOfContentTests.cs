/*
 * Checks two end points of play: the app rating prompt after level 10's intro and the
 * to-be-continued dialog after the last level. Each test starts a local game server and sets it as
 * the server_host setting, and every engine log line is collected so the rating test can see the
 * store link being opened.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// The rating prompt after a level's intro, and the dialog at the end of the last level.
/// </summary>
public class EndOfContentTests : LevelTest
{
	private readonly Server mServer = new Server(0);
	private readonly List<string> mLines = new List<string>();

	public EndOfContentTests()
	{
		mServer.Log = TextWriter.Null;
		mServer.Start();
		// Points the game at the local server's Port before any boot reads the setting.
		SetSetting("server_host", "127.0.0.1:" + mServer.Port);
		Engine.logged += mLines.Add;
	}

	public override void Dispose()
	{
		// Unhooks the log handler before the base Quit resets the engine, and stops the server
		// last.
		Engine.logged -= mLines.Add;
		base.Dispose();
		mServer.Dispose();
	}

	/// <summary>
	/// Plays chapter 1 level 10 up to the end of its intro, when the rating prompt may come.
	/// </summary>
	private void PlayLevel10()
	{
		Write("Level_010", "1K . r");
		EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition("Level_010");
		// Eight seconds lets the intro finish, which is when the prompt may appear.
		Engine.RunSeconds(8f);
		Assert.Equal("Level_010", Application.loadedLevelName);
	}

	[Fact]
	public void TheRatingPromptComesOncePerVersionAndAgainAfterFiveLevelsOnANewOne()
	{
		BootToTitle();
		// Waits up to 200 polls of 5 ms for the server's hello before playing.
		for (int i = 0; i < 200 && !EMNetworkService.instance.helloReceived; i++)
		{
			Thread.Sleep(5);
			Engine.Step();
		}
		PlayLevel10();
		Press("RateAppDialog/button_cancel", "OnClick");
		Assert.Equal("1.2", progression.lastRatedVersion);
		PlayLevel10();
		Assert.Null(Find("RateAppDialog"));

		// With an older rated version, five plays bring no prompt and the sixth does; OK then
		// records the current version and resets the level count to 0.
		progression.lastRatedVersion = "1.1";
		for (int i = 0; i < 5; i++)
		{
			PlayLevel10();
			Assert.Null(Find("RateAppDialog"));
		}
		PlayLevel10();
		Press("RateAppDialog/button_ok", "OnClick");
		Assert.Contains("OpenURL: market://details?id=com.melrarex.rnlt", mLines);
		Assert.Equal("1.2", progression.lastRatedVersion);
		Assert.Equal(0, progression.levelsSinceAppVersionChange);
	}

	[Fact]
	public void TheLastLevelFinishedOpensTheToBeContinuedDialogOnce()
	{
		BootToTitle();
		progression.UnlockChapter(4);
		progression.RegisterOutroViewedForLevel(4, 25); // the ending cinematic seen
		progression.RegisterIntroViewedForLevel(1, 1);
		Write("Level_100", ".K S");
		EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition("Level_100");
		Engine.RunSeconds(3f);
		Press("LevelUI/ButtonPlay", "OnClick");
		Engine.RunSeconds(8f);
		// Finishing Level_100 shows the complete menu and the to-be-continued dialog; cancelling
		// sets the flag, and the game returns to the lobby's level select.
		Assert.NotNull(Find("LevelCompleteMenu"));
		Press("ToBeContinuedDialog/button_cancel", "OnClick");
		Assert.True(progression.toBeContinuedDialogShown);
		Engine.RunSeconds(3f);
		Assert.Equal("Lobby", Application.loadedLevelName);
		Assert.NotNull(Find("LevelSelectMenu"));
	}
}
