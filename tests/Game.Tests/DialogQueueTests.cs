/*
 * Checks the main dialog queue: one dialog shows at a time, the highest priority comes next, the
 * canShowDialog delegate can hold a dialog back, and an error raised before the title screen waits
 * for it.
 */
using UnityEngine;
using Xunit;

public class DialogQueueTests : GameTest
{
	private static EMModalDialog Alert(string text)
	{
		return EMGame.mainGame.GetComponent<EMDialogCreator>().CreateDialog("AlertDialog", text);
	}

	private static string ShownText()
	{
		return Find("AlertDialog/Text").GetComponent<UILabel>().text;
	}

	[Fact]
	public void OneDialogAtATimeAndTheHighestPriorityNext()
	{
		BootToTitle();
		EMDialogQueue queue = EMDialogQueue.mainQueue;
		// The first dialog opens since nothing is showing; "high" is queued last but comes before
		// "low", as priority 5 outranks 0.
		queue.ShowDialog(Alert("first"), 0);
		queue.ShowDialog(Alert("low"), 0);
		queue.ShowDialog(Alert("high"), 5);
		Engine.Step();
		Assert.Single(Engine.FindAll("AlertDialog", false));
		Assert.Equal("first", ShownText());

		Press("AlertDialog/button_ok", "OnClick");
		Assert.Equal("high", ShownText());
		Press("AlertDialog/button_ok", "OnClick");
		Assert.Equal("low", ShownText());
		Press("AlertDialog/button_ok", "OnClick");
		Assert.False(queue.AnyDialogsOpen());
	}

	[Fact]
	public void CanShowDialogHoldsADialogBack()
	{
		BootToTitle();
		EMDialogQueue queue = EMDialogQueue.mainQueue;
		EMDialogQueue.EMDialogQueueCanShowDialog listener = queue.canShowDialog;
		// A delegate refusing every dialog is swapped in, with the original kept for restoring.
		queue.canShowDialog = dialog => false;
		queue.ShowDialog(Alert("held"));
		Engine.Step();
		Assert.False(queue.AnyDialogsOpen());
		Assert.Null(Find("AlertDialog"));

		queue.canShowDialog = listener;
		// With the original delegate back, asking the queue again brings out the held dialog.
		queue.ShowNextDialogInQueueIfPossible();
		Engine.Step();
		Assert.Equal("held", ShownText());
	}

	[Fact]
	public void AnErrorDuringTheFrontLoaderWaitsForTheTitle()
	{
		Engine.Start("FrontLoader");
		Engine.Step();
		EMGame.mainGame.ShowError("[CONNECTION_ERROR_GENERAL]");
		Engine.Step();
		// No dialog opens in the front loader; the error appears, its key turned into text, once
		// the title screen is loaded.
		Assert.False(EMDialogQueue.mainQueue.AnyDialogsOpen());

		Engine.RunSeconds(3f);
		Assert.Equal("TitleMenu", Application.loadedLevelName);
		Assert.Equal("Could not connect. Please check your connection.", Find("ErrorDialog/Text").GetComponent<UILabel>().text);
	}
}
