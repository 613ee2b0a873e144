using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
	[Fact]
	public void BootsToTheTitleWhoseButtonsWork()
	{
		List<string> lines = new List<string>();
		Engine.logged += lines.Add;
		try
		{
			BootToTitle();
			Assert.Equal(3, Progression().hints);
			Assert.NotNull(Find("ButtonTwitter"));
			Assert.Empty(Engine.errors);

			Press("TitleMenu", "OnFacebookPressed");
			Assert.Contains("OpenURL: https://www.facebook.com/example-game-page", lines);

			Press("TitleMenu", "OnTwitterPressed");
			Assert.Equal("Twitter is not supported on this device.", Find("ErrorDialog/Text").GetComponent<UILabel>().text);
			Assert.True(EMDialogQueue.mainQueue.AnyDialogsOpen());
			Press("ErrorDialog/button_ok", "OnClick");
			Assert.Null(Find("ErrorDialog"));
			Assert.Null(Find("DialogScreenDimmer"));
			Assert.False(EMDialogQueue.mainQueue.AnyDialogsOpen());
		}
		finally
		{
			Engine.logged -= lines.Add;
		}
	}

	[Fact]
	public void ProgressionIsSavedAndLoadedBackAtTheNextStart()
	{
		BootToTitle();
		PlayerProgression progression = EMGame.mainGame.GetComponent<GameData>().playerProgression;
		progression.RegisterLevelComplete(1, 1, 2);
		progression.RegisterLevelComplete(1, 2, 3);
		progression.UnlockChapter(2);
		progression.hints = 7;
		progression.UnlockHintForLevel(1, 2);
		progression.robot1Name = "Ada";
		progression.robot2Pronoun = PlayerProgression.RobotPronoun.They;
		EMGame.mainGame.GetComponent<SaveManager>().Save();
		Assert.True(File.Exists(Path.Combine(saveFolder, "savegame")));

		Quit();
		BootToTitle();
		progression = EMGame.mainGame.GetComponent<GameData>().playerProgression;
		Assert.Equal(3, progression.NumLevelsUnlocked(1));
		Assert.Equal(new List<int> { 2 }, progression.HeartSolutionsForLevel(1, 1));
		Assert.Equal(new List<int> { 3 }, progression.HeartSolutionsForLevel(1, 2));
		Assert.True(progression.IsChapterUnlocked(2));
		Assert.False(progression.IsChapterUnlocked(3));
		Assert.Equal(7, progression.hints);
		Assert.True(progression.IsHintUnlockedForLevel(1, 2));
		Assert.Equal("Ada", progression.robot1Name);
		Assert.Equal(PlayerProgression.RobotPronoun.They, progression.robot2Pronoun);
	}

	[Fact]
	public void ThePlayerPressesOnlyAnObjectWithItsColliderOn()
	{
		BootToTitle();
		Program.Run("send EMGame ShowMenu CheatMenu");
		Engine.Step();
		Assert.Null(Find("CheatMenu"));
		Program.Run("send ButtonTwitter OnClick");
		Assert.NotNull(Find("ErrorDialog"));
	}
}
