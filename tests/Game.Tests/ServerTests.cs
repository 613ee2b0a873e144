/*
 * Checks the game's network client against an in-process GameServer whose log is captured in a
 * StringWriter. Each test boots the game pointed at the server and lets the first Hello finish. It
 * then forces schedulers, presses menus or repoints the host to other ports. Results are read on
 * both sides: the game's account and network service, the server's single account, and the
 * sequence of request lines in the log. Ports from Answering return fixed bodies and drive the
 * maintenance, out-of-date and backoff branches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// The game against the server stand-in, run in-process on a free loopback port.
/// </summary>
public class ServerTests : GameTest
{
	private readonly Server mServer = new Server(0);
	/// <summary>
	/// Collects the server's log lines; tests filter them by their leading word to see which
	/// requests were made and what each returned.
	/// </summary>
	private readonly StringWriter mServerLog = new StringWriter();

	public ServerTests()
	{
		mServer.Log = mServerLog;
		mServer.Start();
	}

	public override void Dispose()
	{
		base.Dispose();
		mServer.Dispose();
	}

	/// <summary>
	/// Starts the game pointed at the server and lets the first Hello finish on the title screen.
	/// </summary>
	private void Boot()
	{
		Engine.Start("FrontLoader");
		PointAt(mServer.Port);
		Engine.RunSeconds(3f);
		Run(20);
	}

	private static void PointAt(int port)
	{
		EMGameServerRequest.hostName = "127.0.0.1:" + port;
	}

	private Account ServerAccount()
	{
		// Fails unless the server holds exactly one account, and returns it.
		return Assert.Single(mServer.Accounts);
	}

	[Fact]
	public void TheFirstHelloGetsNamesThatAreSavedAndTheAnswerIsParsed()
	{
		Boot();
		EMAccount account = EMGame.mainGame.account;
		Account onServer = ServerAccount();
		// The names the server handed out are stored on the game's account, and the durable name
		// also serves as the profile key.
		Assert.Equal(onServer.EphemeralName, account.ephemeralName);
		Assert.Equal(onServer.DurableName, account.durableName);
		Assert.True(EMNetworkService.instance.helloReceived);
		Assert.Equal(onServer.DurableName, account.profileKey);
		Assert.Equal("A", account.dataGroup);
		Assert.Equal(25, EMNetworkService.instance.IAPProductWithName("com.melrarex.rnlt.hints.medium").value);
		Assert.True(EMClock.instance.HasTrustedTime());
		Assert.Empty(Engine.errors);

		Quit();
		// The second boot runs under fr-FR, still gets its Hello answered, and reuses the same
		// server account with an unchanged ephemeral name.
		InCulture("fr-FR", Boot); // a comma before the decimals
		Assert.Equal(onServer.DurableName, ServerAccount().DurableName);
		Assert.Equal(onServer.EphemeralName, EMGame.mainGame.account.ephemeralName);
		Assert.True(EMNetworkService.instance.helloReceived);
		// Each line is cut at " (" and trimmed, leaving the request name and its result code. The
		// first boot logs two Hellos, -27 then 0, and the second boot logs one, 0.
		Assert.Equal(new[] { "Hello -> -27", "Hello -> 0", "Hello -> 0" },
			mServerLog.ToString().Split('\n').Where(line => line.StartsWith("Hello")).Select(line => line.Split(" (")[0].Trim()));
	}

	[Fact]
	public void AHelloWithNamesTheServerDoesNotKnowDropsThemOneByOneUntilItGetsNewOnes()
	{
		Boot();
		EMAccount account = EMGame.mainGame.account;
		// Replacing both names with ones the server never issued and forcing a Hello makes the
		// client retry. The log shows -22 and -23, then -27 and 0 as in a first boot, and the
		// server ends with a second account whose names the game now holds.
		account.ephemeralName = "eph-unknown";
		account.durableName = "dur-unknown";
		EMNetworkService.instance.ForceScheduling<EMHelloScheduler>(null);
		Run(10);
		Account onServer = mServer.Accounts[1];
		Assert.Equal(onServer.EphemeralName, account.ephemeralName);
		Assert.Equal(onServer.DurableName, account.durableName);
		Assert.True(EMNetworkService.instance.helloReceived);
		Assert.Equal(new[] { "Hello -> -27", "Hello -> 0", "Hello -> -22", "Hello -> -23", "Hello -> -27", "Hello -> 0" },
			mServerLog.ToString().Split('\n').Where(line => line.StartsWith("Hello")).Select(line => line.Split(" (")[0].Trim()));
	}

	[Fact]
	public void AnUploadSendsWhatChangedAndTheTimerSurvivesARestart()
	{
		Boot();
		// A forced upload puts hints 3 in the private snapshot, the server keeps a parsed one, and
		// the game's snapshot version becomes 1.
		EMNetworkService.instance.ForceScheduling<EMSnapshotUploadScheduler>(null);
		Run(5);
		Account onServer = ServerAccount();
		Assert.Contains("\"hints\":3", onServer.PrivateSnapshot);
		Assert.NotNull(onServer.ParsedSnapshot);
		Assert.Equal(1, EMGame.mainGame.account.snapshotVersion);

		// Hints change to 9 and two more uploads are forced. The log then shows the snapshot lines
		// private, parsed, private, and the server's version reaches 2.
		EMGame.mainGame.GetComponent<GameData>().playerProgression.hints = 9;
		EMNetworkService.instance.ForceScheduling<EMSnapshotUploadScheduler>(null);
		Run(5);
		EMNetworkService.instance.ForceScheduling<EMSnapshotUploadScheduler>(null);
		Run(5);
		Assert.Contains("\"hints\":9", onServer.PrivateSnapshot);
		Assert.Equal(2, onServer.SnapshotVersion);
		Assert.Equal(new[] { "private", "parsed", "private" },
			mServerLog.ToString().Split('\n').Where(line => line.StartsWith("snapshot ")).Select(line => line.Split(' ')[1]));

		// The scheduler timer is read after the save, so the value compared after the restart is
		// the one that was written. Engine.Start alone, without Boot, loads the saved timer and
		// snapshot version.
		EMGame.mainGame.GetComponent<SaveManager>().Save();
		object timer = EMNetworkService.instance.SaveSchedulerData()["SnapshotUploadScheduler"];
		Quit();
		Engine.Start("FrontLoader");
		Assert.Equal(timer, EMNetworkService.instance.SaveSchedulerData()["SnapshotUploadScheduler"]);
		Assert.Equal(2, EMGame.mainGame.account.snapshotVersion);
	}

	[Fact]
	public void PlaySendsTheDeviceTokenWhichIsKeptOnlyOnceTheServerTakesIt()
	{
		Boot();
		// An empty device token is not kept, so the account's token stays null.
		EMNetworkService.instance.UpdateDeviceToken("");
		Run(5);
		Assert.Null(EMGame.mainGame.account.apnsToken);

		// Pressing Play sends the device token. The account stores it once the server has it, and
		// the two values match.
		Press("TitleMenu", "OnPlayPressed");
		Run(5);
		Assert.StartsWith("APA91b", ServerAccount().DeviceToken);
		Assert.Equal(ServerAccount().DeviceToken, EMGame.mainGame.account.apnsToken);
	}

	[Fact]
	public void FeedbackTypedInOptionsGoesOutInChunksOf250()
	{
		Boot();
		EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("OptionsMenu");
		Engine.Step();
		Press("OptionsMenu/ButtonFeedback", "OnClick");
		Press("FeedbackDialog/button_ok", "OnClick");
		UIInput input = Find("FeedbackEntryDialog/Text").GetComponentInChildren<UIInput>();
		input.isSelected = true;
		// 600 characters typed in one entry reach the server as three pieces: 250, 250 and the
		// remaining 100.
		input.value = new string('a', 250) + new string('b', 250) + new string('c', 100);
		input.isSelected = false;
		Press("FeedbackEntryDialog/button_ok", "OnClick");
		Run(10);
		Assert.Equal(new[] { new string('a', 250), new string('b', 250), new string('c', 100) }, ServerAccount().Feedback);
	}

	[Fact]
	public void MaintenanceOutOfDateAndAFailedHelloEachTakeTheirBranch()
	{
		Boot();
		// Each check points the game at a port that returns a fixed Hello answer, then resumes
		// with Pause(false) and runs frames. This body, with res -10, brings the maintenance
		// message.
		PointAt(Answering("{\"aut\":[1,0,0],\"vdm\":[{\"att\":{\"ord\":1},\"sta\":0,\"res\":-10,\"pay\":[]}]}"));
		Engine.Pause(false);
		Run(5);
		Assert.Equal("Your account is under maintenance. Please try again later.", DialogText("ErrorDialog"));
		Press("ErrorDialog/button_ok", "OnClick");

		// This body, with sta -1001, brings the update dialog. After it is dismissed, a further
		// resume against the same answer shows no dialog, and that still holds after a save and a
		// restart.
		int outOfDate = Answering("{\"aut\":[1,0,0],\"vdm\":[{\"att\":{\"ord\":1},\"sta\":-1001,\"res\":0,\"pay\":[]}]}");
		PointAt(outOfDate);
		Engine.Pause(false);
		Run(5);
		Assert.Equal("A new version of the game is available. Please update.", DialogText("AppUpdateDialog"));
		Press("AppUpdateDialog/button_ok", "OnClick");
		Engine.Pause(false);
		Run(5);
		Assert.Null(Find("AppUpdateDialog"));
		EMGame.mainGame.GetComponent<SaveManager>().Save();
		Quit();
		Boot();
		PointAt(outOfDate);
		Engine.Pause(false);
		Run(5);
		Assert.Null(Find("AppUpdateDialog"));

		int port = mServer.Port;
		// The real server is stopped on its own port. A background Hello that fails shows no
		// dialog, but an explicit network check returns false and shows the error one frame later.
		mServer.Stop();
		PointAt(port);
		Engine.Pause(false);
		Run(5);
		Assert.Null(Find("ErrorDialog"));
		Assert.False(EMGame.mainGame.CheckCanAccessNetworkAndShowErrorIfNecessary());
		Run(1);
		Assert.Equal("Could not reach the server. Please try again later.", DialogText("ErrorDialog"));
	}

	/// <summary>
	/// Exposes a scheduler's protected BackoffSeconds so the test can read it between requests.
	/// </summary>
	private class BackoffProbe : EMNetworkMessageScheduler
	{
		public int Backoff()
		{
			return BackoffSeconds();
		}
	}

	[Fact]
	public void TheBackoffRisesWithEachFailureAndResetsOnSuccess()
	{
		Boot();
		BackoffProbe probe = new BackoffProbe();
		mServer.Stop();
		List<int> backoff = new List<int>();
		for (int i = 0; i < 3; i++)
		{
			// Three failed Hellos to the stopped server double the backoff through 2, 4 and 8
			// seconds, and one answered Hello resets it to 1.
			probe.CreateAndSendRequest("Hello", new List<object>());
			Run(3);
			backoff.Add(probe.Backoff());
		}
		PointAt(Answering("{\"aut\":[1,0,0],\"vdm\":[{\"att\":{\"ord\":1},\"sta\":0,\"res\":0,\"pay\":[]}]}"));
		probe.CreateAndSendRequest("Hello", new List<object>());
		Run(3);
		backoff.Add(probe.Backoff());
		Assert.Equal(new[] { 2, 4, 8, 1 }, backoff);
	}
}
