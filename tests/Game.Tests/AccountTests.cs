using System;
using System.IO;
using System.Linq;
using System.Threading;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// E-mail backup, transfer to another device (another save folder) and the cloud save download,
/// against the server stand-in run in-process.
/// </summary>
public class AccountTests : GameTest
{
	private readonly Server mServer = new Server(0);
	private readonly StringWriter mServerLog = new StringWriter();
	private readonly string mOtherDevice = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

	public AccountTests()
	{
		mServer.Log = mServerLog;
		mServer.Start();
		Directory.CreateDirectory(mOtherDevice);
	}

	public override void Dispose()
	{
		base.Dispose();
		mServer.Dispose();
		Directory.Delete(mOtherDevice, true);
	}

	/// <summary>
	/// Starts the game on the device with this save folder, pointed at the server, up to the title
	/// screen and its first Hello; given an interval, a needed snapshot download is asked that often.
	/// </summary>
	private void Boot(string device, string secondsBetweenDownloads = null)
	{
		Quit();
		if (secondsBetweenDownloads != null)
		{
			SetSetting("seconds_between_snapshot_download", secondsBetweenDownloads);
		}
		Application.persistentDataPath = device;
		Engine.Start("FrontLoader");
		EMGameServerRequest.hostName = "127.0.0.1:" + mServer.Port;
		Run(200);
	}


	private static void Type(string path, string text)
	{
		Find(path).GetComponent<UIInput>().value = text;
	}



	private string[] ServerSaid(string kind)
	{
		return mServerLog.ToString().Split('\n').Where(line => line.StartsWith(kind + " ->")).Select(line => line.Trim()).ToArray();
	}

	private static string PasteboardKey(string setting, string email)
	{
		return EMSettings.instance.StringValue(setting) + "." + email;
	}

	private static void BackUp(string email)
	{
		EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("OptionsMenu");
		Press("OptionsMenu/ButtonBackup", "OnClick");
		Type("EmailBackupMenu/EmailLabel", email);
		Press("EmailBackupMenu/ButtonOK", "OnClick");
		Run(5);
	}

	private static void Transfer(string email)
	{
		Press("ButtonTransfer", "OnClick");
		Run(150);
		EnterEmail(email);
	}

	private static void EnterEmail(string email)
	{
		Type("TransferMenu/EmailLabel", email);
		Press("TransferMenu/ButtonOK", "OnClick");
		Run(150);
	}

	[Fact]
	public void ABackedUpGameMovesToAnotherDeviceWithTheChallengeCodeAndTheOldDeviceIsToldSo()
	{
		Boot(saveFolder);
		Progression().RegisterLevelComplete(1, 1, 3);
		Progression().hints = 7;
		Progression().robot1Name = "Ada";
		EMNetworkService.instance.ForceScheduling<EMSnapshotUploadScheduler>(null);
		BackUp(" A@example.com");
		Assert.Equal("Your backup e-mail has been changed.", DialogText("AlertDialog"));
		Assert.Equal("mailto:a@example.com", EMGame.mainGame.account.authenticatorName);
		Account account = mServer.Accounts.Single(a => a.Email == "a@example.com");

		Boot(mOtherDevice);
		Transfer("a@example.com");
		Assert.Equal("ChallengeCodeMenu", Application.loadedLevelName);
		Type("ChallengeCodeMenu/CodeLabel", account.ChallengeCode);
		Press("ChallengeCodeMenu/ButtonOK", "OnClick");
		Run(150);
		Assert.Equal("Lobby", Application.loadedLevelName);

		Boot(mOtherDevice);
		Assert.Equal(7, Progression().hints);
		Assert.Equal("Ada", Progression().robot1Name);
		Assert.Contains(3, Progression().HeartSolutionsForLevel(1, 1));
		Assert.Equal(account.DurableName, EMGame.mainGame.account.durableName);
		Assert.Equal(account.DurableName, EMPasteboardInterface.GetValueFromPasteboard(PasteboardKey("durable_pasteboard", "a@example.com")));

		Boot(saveFolder);
		Assert.Equal("This game has been moved to another device.", DialogText("AlertDialog"));
		Press("AlertDialog/button_ok", "OnClick");
		Run(150);
		Assert.Equal("TransferMenu", Application.loadedLevelName);
		Assert.Null(EMPasteboardInterface.GetValueFromPasteboard(PasteboardKey("durable_pasteboard", "a@example.com")));
	}

	[Fact]
	public void AnEmailInUseAnUnknownOneAndAnInvalidOneAreRefused()
	{
		Boot(mOtherDevice);
		BackUp("a@example.com");
		Boot(saveFolder);
		int hellos = ServerSaid("Hello").Length;
		BackUp("not-an-email");
		Assert.Equal(hellos, ServerSaid("Hello").Length);
		Type("EmailBackupMenu/EmailLabel", "a@example.com");
		Press("EmailBackupMenu/ButtonOK", "OnClick");
		Run(5);
		Assert.Equal("This e-mail is already in use.", DialogText("ErrorDialog"));
		Assert.Null(EMGame.mainGame.account.authenticatorName);

		Boot(saveFolder);
		Transfer("not-an-email");
		Assert.Empty(ServerSaid("Null"));
		EnterEmail("nobody@example.com");
		Assert.Equal("No account uses this e-mail.", DialogText("ErrorDialog"));
		Assert.Equal("TransferMenu", Application.loadedLevelName);
	}

	[Fact]
	public void AWrongCodeIsRefusedAndThePlayerMayTryAgainOrGoBack()
	{
		Boot(mOtherDevice);
		BackUp("a@example.com");
		Boot(saveFolder);
		Transfer("a@example.com");
		Type("ChallengeCodeMenu/CodeLabel", "wrong");
		Press("ChallengeCodeMenu/ButtonOK", "OnClick");
		Run(5);
		Assert.Equal("This code is not right. Please check it and try again.", DialogText("ErrorDialog"));
		Assert.Equal("ChallengeCodeMenu", Application.loadedLevelName);
		Press("ErrorDialog/button_ok", "OnClick");
		Press("ChallengeCodeMenu/ButtonOK", "OnClick");
		Run(5);
		Assert.Equal(new[] { "Hello -> -25", "Hello -> -26", "Hello -> -26" }, ServerSaid("Hello").TakeLast(3));
		Press("ChallengeCodeMenu/ButtonBack", "OnClick");
		Run(150);
		Assert.Equal("TransferMenu", Application.loadedLevelName);
	}

	[Fact]
	public void TheNamesKeptOnTheDeviceBringTheGameBackWithoutACode()
	{
		Boot(saveFolder);
		Progression().hints = 7;
		EMNetworkService.instance.ForceScheduling<EMSnapshotUploadScheduler>(null);
		BackUp("a@example.com");
		Quit();
		File.Delete(Path.Combine(saveFolder, "savegame"));
		File.Delete(Path.Combine(saveFolder, "savegame_backup"));

		Boot(saveFolder);
		Assert.Equal(3, Progression().hints);
		Transfer("a@example.com");
		Run(150);
		Assert.Equal("Lobby", Application.loadedLevelName);
		Assert.Equal(7, Progression().hints);
		Assert.DoesNotContain("Hello -> -25", ServerSaid("Hello"));
	}

	[Fact]
	public void StaleNamesKeptOnTheDeviceAreClearedAndTheTransferAsksForTheCode()
	{
		Boot(mOtherDevice);
		BackUp("a@example.com");
		Boot(saveFolder);
		EMPasteboardInterface.SetValue(PasteboardKey("durable_pasteboard", "a@example.com"), "dur-stale");
		EMPasteboardInterface.SetValue(PasteboardKey("ephemeral_pasteboard", "a@example.com"), "eph-stale");
		Transfer("a@example.com");
		Assert.Equal(new[] { "Hello -> -23", "Hello -> -22", "Hello -> -25" }, ServerSaid("Hello").TakeLast(3));
		Assert.Null(EMPasteboardInterface.GetValueFromPasteboard(PasteboardKey("durable_pasteboard", "a@example.com")));
		Assert.Null(EMPasteboardInterface.GetValueFromPasteboard(PasteboardKey("ephemeral_pasteboard", "a@example.com")));
		Assert.Equal("ChallengeCodeMenu", Application.loadedLevelName);
	}

	[Fact]
	public void ADownloadTheServerAsksForHoldsTheOtherSchedulersBackAndReplacesTheProgress()
	{
		Boot(saveFolder, "0"); // asked every frame, also while the download is under way
		Progression().hints = 9;
		EMNetworkService.instance.ForceScheduling<EMSnapshotUploadScheduler>(null);
		Run(5);
		Progression().hints = 1;

		EMGameServerRequest.hostName = "127.0.0.1:" + Answering("{\"aut\":[1,0,0],\"vdm\":[{\"att\":{\"ord\":1},\"sta\":0,\"res\":-11,\"pay\":[]}]}");
		Engine.Pause(false);
		for (int i = 0; i < 60 && !EMNetworkService.instance.needSnapshotDownload; i++)
		{
			Run(1);
		}
		EMGameServerRequest.hostName = "127.0.0.1:" + mServer.Port;
		EMNetworkService.instance.ForceScheduling<EMSnapshotUploadScheduler>(null);
		Run(1);
		Thread.Sleep(1100); // past the one-second floor between two asks, with the download under way
		Run(4);
		Assert.Equal(new[] { "UploadSnapshot -> 0", "DownloadSnapshot -> 0" }, ServerSaid("UploadSnapshot").Concat(ServerSaid("DownloadSnapshot")));
		Assert.Equal("This game has been moved to another device.", DialogText("AlertDialog"));
		Assert.Equal(1, Progression().hints);
		Press("AlertDialog/button_ok", "OnClick");
		Run(150);
		Assert.Equal(9, Progression().hints);
		Assert.Equal("TitleMenu", Application.loadedLevelName);
		Assert.False(EMNetworkService.instance.needSnapshotDownload);
	}
}
