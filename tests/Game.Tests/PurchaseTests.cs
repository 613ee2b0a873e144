/*
 * Runs purchases end to end. The game talks to an in-process GameServer over loopback and to a
 * store class that each test primes, and the tests then read both sides. xUnit builds a new
 * instance per test, so each test gets its own server, started in the constructor, and a store
 * reset at both ends. Tests press shop items or chapter buttons, run frames, read and dismiss
 * dialogs, then compare hints, unlocked chapters and the server's receipt. Receipt status is
 * polled on the wall clock, so steps that wait for it use RunFor rather than a frame count.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using GameServer;
using UnityEngine;
using Xunit;
using Store = com.melrarex.rnlt.androidplugins.EMIAPInterface;

/// <summary>
/// The hint shop, chapter purchases and restore, against the store stand-in and the server
/// stand-in run in-process on a free loopback port.
/// </summary>
public class PurchaseTests : GameTest
{
	/// <summary>
	/// Port 0 lets the server take a free port, which is read back through mServer.Port.
	/// </summary>
	private readonly Server mServer = new Server(0);

	public PurchaseTests()
	{
		// The server's log output is discarded in these tests.
		mServer.Log = TextWriter.Null;
		mServer.Start();
		Store.Reset();
	}

	public override void Dispose()
	{
		base.Dispose();
		mServer.Dispose();
		Store.Reset();
	}

	/// <summary>
	/// Starts the game pointed at the server, asking a receipt's status every frame rather than
	/// every 10 seconds, and lets the first Hello finish on the title screen.
	/// </summary>
	private void Boot()
	{
		SetSetting("seconds_between_receipt_status", "0");
		Engine.Start("FrontLoader");
		// hostName is set after Start but before any frame runs, so the requests sent in the
		// following frames reach this server. The setting above is written before Start.
		EMGameServerRequest.hostName = "127.0.0.1:" + mServer.Port;
		Engine.RunSeconds(3f);
		Run(20);
	}


	/// <summary>
	/// Frames for that many seconds of the wall clock, which times the receipt status requests.
	/// </summary>
	private static void RunFor(double seconds)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (clock.Elapsed.TotalSeconds < seconds)
		{
			Run(1);
			// Sleeps between frames so that wall time passes instead of busy-looping.
			Thread.Sleep(5);
		}
	}

	private static void OpenShop()
	{
		EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("HintShopMenu");
		Run(3);
	}

	private static void ToLobby()
	{
		Progression().RegisterIntroViewedForLevel(1, 1); // the tutorial seen
		Press("TitleMenu", "OnPlayPressed");
		Engine.RunSeconds(3f);
		Run(3);
	}


	private static string Label(string path)
	{
		return Find(path).GetComponent<UILabel>().text;
	}

	/// <summary>
	/// Reads the dialog on screen and presses its OK button.
	/// </summary>
	private static string Dismiss(string dialog)
	{
		string text = Label(dialog + "/Text");
		Press(dialog + "/button_ok", "OnClick");
		return text;
	}

	private Receipt OnlyReceipt()
	{
		// Fails unless the server holds exactly one account with exactly one receipt, and returns
		// that receipt.
		return Assert.Single(Assert.Single(mServer.Accounts).Receipts);
	}

	// The store's receipt (purchase token), as the game sent it on to the server.
	private string Token()
	{
		// Parses the receipt's Data as JSON and reads its token string; the tests pass it to
		// Store.IsReceiptOpen to check that the store side was closed.
		return JsonDocument.Parse(OnlyReceipt().Data).RootElement.GetProperty("token").GetString();
	}

	[Fact]
	public void TheShopListsThePacksAndAnUnpaidPurchaseChangesNothing()
	{
		Boot();
		OpenShop();
		Assert.Null(Find("HintShopMenu/Downloading"));
		// The game starts with 3 hints, and packs 1 to 3 are listed as 10, 25 and 60 hints.
		Assert.Equal("3", Label("HintShopMenu/LabelPlayerAmount"));
		Assert.Equal(new[] { "10", "25", "60" }, new[] { 1, 2, 3 }.Select(i => Label("HintShopMenu/Item" + i + "/LabelAmount" + i)));
		Assert.Equal(new[] { "$0.99", "$1.99", "$4.99" }, new[] { 1, 2, 3 }.Select(i => Label("HintShopMenu/Item" + i + "/LabelCost" + i)));

		// The store was not told to succeed, so this purchase fails at the store: no receipt
		// reaches the server and no purchase stays in progress.
		Press("HintShopMenu/Item1", "OnClick");
		Run(3);
		Assert.Equal("The purchase could not be completed.", Dismiss("ErrorDialog"));
		Assert.Equal(3, Progression().hints);
		Assert.Empty(Assert.Single(mServer.Accounts).Receipts);
		Assert.False(EMNetworkService.instance.IsIAPPurchaseInProgress());

		Press("HintShopMenu/ButtonBack", "OnClick");
		Run(1);
		Assert.Null(Find("HintShopMenu"));
		OpenShop();
		Press("HintShopMenu/ButtonClose", "OnClick");
		Run(1);
		Assert.Null(Find("HintShopMenu"));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ALockedChapterIsOfferedAndUnpaidStaysLocked()
	{
		Boot();
		ToLobby();
		// Pressing a locked chapter offers it for sale. With an unprimed store the error shows,
		// the chapter stays locked and no level select opens.
		Press("Level_2", "OnClick");
		Run(3);
		Assert.Equal("The purchase could not be completed.", Dismiss("ErrorDialog"));
		Assert.False(Progression().IsChapterUnlocked(2));
		Assert.NotNull(Find("Level_2/Locked"));
		Assert.Null(Find("LevelSelectMenu"));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void RestoreRunsTheStoresRestoreWhichDeliversSilently()
	{
		Boot();
		EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("OptionsMenu");
		Press("OptionsMenu/ButtonRestore", "OnClick");
		Run(3);
		// With nothing restorable, the restore only shows its alert and unlocks nothing.
		Assert.Equal("Restoring purchases...", Dismiss("AlertDialog"));
		Assert.False(Progression().IsChapterUnlocked(3));

		// Once this product is restorable, restore unlocks chapters 3 and 4 and raises hints from
		// 3 to 18, which is 15 more. No dialog appears beyond the alert.
		Store.AddRestorable("com.melrarex.rnlt.persists.chap34p");
		Press("OptionsMenu/ButtonRestore", "OnClick");
		Run(3);
		Assert.Equal("Restoring purchases...", Dismiss("AlertDialog"));
		Assert.True(Progression().IsChapterUnlocked(3) && Progression().IsChapterUnlocked(4));
		Assert.Equal(18, Progression().hints);
		Assert.Null(Find("AlertDialog"));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void APaidHintPackAddsTheServersAmountIsSavedAndFinalized()
	{
		Boot();
		// Both sides are primed: the store completes the purchase and the server accepts the
		// receipt.
		mServer.AcceptReceipts(true);
		Store.MakeNextPurchaseSucceed(true);
		OpenShop();
		Press("HintShopMenu/Item2", "OnClick");
		RunFor(2);
		Assert.Equal("Your purchase is being processed.", Dismiss("AlertDialog"));
		Assert.Equal("Thank you for your purchase!", Dismiss("AlertDialog"));
		Assert.Equal("Back up your purchases with an e-mail?", Label("RequestEmailBackupDialog/Text"));
		Press("RequestEmailBackupDialog/button_cancel", "OnClick");
		// Item2 is the 25 pack, so 3 + 25 = 28. The server accepts and finalizes the receipt, and
		// the store's receipt for that token is closed.
		Assert.Equal(28, Progression().hints);
		Assert.True(Progression().hasSpentMoney);
		Assert.True(OnlyReceipt().Accepted && OnlyReceipt().Finalized);
		Assert.False(Store.IsReceiptOpen(Token()));
		Assert.False(EMNetworkService.instance.IsIAPPurchaseInProgress());

		Quit();
		Boot();
		// The 28 hints are read back after the restart.
		Assert.Equal(28, Progression().hints);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void APaidChapterUnlocksItInTheLobby()
	{
		Boot();
		ToLobby();
		mServer.AcceptReceipts(true);
		Store.MakeNextPurchaseSucceed(true);
		Press("Level_2", "OnClick");
		RunFor(2);
		Assert.True(Progression().IsChapterUnlocked(2));
		Assert.Null(Find("Level_2/Locked"));
		// The server records the chapter 2 product id on the receipt.
		Assert.Equal("com.melrarex.rnlt.persists.chap2", OnlyReceipt().ProductId);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ARefusedReceiptDeliversNothing()
	{
		Boot();
		// Only the store is primed, and the server was not told to accept, so the receipt is
		// refused. Hints stay at 3 and nothing counts as money spent, yet the store receipt is
		// still closed and the purchase ends.
		Store.MakeNextPurchaseSucceed(true);
		OpenShop();
		Press("HintShopMenu/Item3", "OnClick");
		RunFor(2);
		Assert.Equal("Your purchase is being processed.", Dismiss("AlertDialog"));
		Assert.Equal("The purchase failed.", Dismiss("ErrorDialog"));
		Assert.Equal(3, Progression().hints);
		Assert.False(Progression().hasSpentMoney);
		Assert.False(OnlyReceipt().Accepted);
		Assert.False(Store.IsReceiptOpen(Token()));
		Assert.False(EMNetworkService.instance.IsIAPPurchaseInProgress());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void APendingPurchaseBlocksASecondOneAndCompletesAfterARestart()
	{
		Boot();
		// With the server down, the store purchase completes but cannot be checked, so it stays
		// pending and a second purchase is refused.
		mServer.Stop();
		Store.MakeNextPurchaseSucceed(true);
		OpenShop();
		Press("HintShopMenu/Item1", "OnClick");
		Run(5);
		Assert.Equal("Your purchase is being processed.", Dismiss("AlertDialog"));
		Press("HintShopMenu/Item2", "OnClick");
		Assert.Equal("A purchase is already in progress.", Dismiss("ErrorDialog"));
		// The game is saved before quitting. The next boot, with the server back and accepting,
		// finishes the pending purchase: Item1's 10 hints give 3 + 10 = 13, and the receipt is
		// finalized.
		EMGame.mainGame.GetComponent<SaveManager>().Save();
		Quit();

		mServer.Start();
		mServer.AcceptReceipts(true);
		Boot();
		RunFor(2);
		Assert.Equal(13, Progression().hints);
		Assert.True(OnlyReceipt().Finalized);
		Assert.False(EMNetworkService.instance.IsIAPPurchaseInProgress());
	}
}
