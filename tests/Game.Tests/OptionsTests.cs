/*
 * Opens the options menu on the title screen and checks that its toggles and the robot naming
 * reach the sound engine, the progression and the text scrubber. It also checks which of these
 * changes survive a Quit and a fresh boot. Toggle presses the button for the current state and
 * asserts that it was swapped for its opposite, and Type plays a keyboard entry into a UIInput.
 * Each restart is Quit followed by BootToTitle, after which Progression() reads what was loaded.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class OptionsTests : GameTest
{

	private static void OpenOptions()
	{
		// The menu is shown through the menu stack, then one frame runs so its objects exist
		// before they are found.
		EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("OptionsMenu");
		Engine.Step();
	}

	/// <summary>
	/// As the keyboard types: the input is selected, gets the text, and is let go.
	/// </summary>
	private static void Type(string path, string text)
	{
		UIInput input = Find(path).GetComponentInChildren<UIInput>();
		input.isSelected = true;
		input.value = text;
		input.isSelected = false;
		Engine.Step();
	}

	private static void Toggle(string option, bool from)
	{
		// With from set to true the "On" button is pressed, and it must vanish and leave the "Off"
		// one. For example, Toggle("Music", true) presses MusicOn and expects MusicOff.
		Press("OptionsMenu/" + option + (from ? "On" : "Off"), "OnClick");
		Assert.Null(Find("OptionsMenu/" + option + (from ? "On" : "Off")));
		Assert.NotNull(Find("OptionsMenu/" + option + (from ? "Off" : "On")));
	}

	[Fact]
	public void TogglesReachTheSoundEngineAndOnlyNotificationsAreSavedAtOnce()
	{
		BootToTitle();
		OpenOptions();
		Toggle("Music", true);
		Assert.Equal(0f, AkSoundEngine.rtpcValues["Volume_Music"]);
		Toggle("Music", false);
		Assert.Equal(1f, AkSoundEngine.rtpcValues["Volume_Music"]);
		Toggle("Music", true);
		Toggle("Sound", true);
		Assert.Equal(0f, AkSoundEngine.rtpcValues["Volume_SFX"]);
		Assert.Equal("playSelect", AkSoundEngine.events[AkSoundEngine.events.Count - 1]);

		// The first session's music and sound changes are not written: after the restart both read
		// enabled again.
		Quit();
		BootToTitle();
		Assert.True(Progression().musicEnabled);
		Assert.True(Progression().soundEnabled);
		OpenOptions();
		Toggle("Music", true);
		Toggle("Notifications", true);

		// After this restart notifications and music both read off while sound stays on. So the
		// save that follows the notifications toggle also holds the music change made before it.
		Quit();
		BootToTitle();
		Assert.False(Progression().notificationsEnabled);
		Assert.False(Progression().musicEnabled);
		Assert.Equal(0f, AkSoundEngine.rtpcValues["Volume_Music"]);
		OpenOptions();
		Assert.NotNull(Find("OptionsMenu/NotificationsOff"));
		Assert.NotNull(Find("OptionsMenu/MusicOff"));
		Assert.NotNull(Find("OptionsMenu/SoundOn"));
		Press("OptionsMenu/ButtonClose", "OnClick");
		Assert.Null(Find("OptionsMenu"));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void RobotNamedThroughTheMenuIsSavedAndScrubbedOnceNameAndPronounAreSet()
	{
		BootToTitle();
		OpenOptions();
		Press("OptionsMenu/ButtonCustomize", "OnClick");
		// Neither the OK button nor the pronoun choice exists until a name is typed. Clearing the
		// name later removes OK again, so OK needs both a name and a pronoun.
		Assert.Null(Find("Robot1/ButtonOK"));
		Assert.Null(Find("Robot1/PronounSelection"));

		Type("Robot1/NameBackground", "Ada");
		Assert.Equal("Ada", Find("Robot1/NameBackground/Name").GetComponent<UILabel>().text);
		Assert.NotNull(Find("Robot1/PronounSelection"));
		Assert.Null(Find("Robot1/ButtonOK"));
		Press("Robot1/PronounSelection/Pronoun2", "OnClick");
		Assert.NotNull(Find("Robot1/PronounSelection/Pronoun2/Highlight"));
		Assert.Null(Find("Robot1/PronounSelection/Pronoun1/Highlight"));
		Type("Robot1/NameBackground", "");
		Assert.Null(Find("Robot1/ButtonOK"));
		Type("Robot1/NameBackground", "Ada");
		Press("Robot1/ButtonOK", "OnClick");
		Assert.Null(Find("CustomizeRobotsMenu"));

		Quit();
		BootToTitle();
		Assert.Equal("Ada", Progression().robot1Name);
		Assert.Equal(PlayerProgression.RobotPronoun.He, Progression().robot1Pronoun);
		// Pronoun2 is stored as He. A lowercase placeholder scrubs to "he" and a capitalized one
		// to "He"; robot 2 was not named here, so its name placeholder comes back as written.
		Assert.Equal("Ada said he would come.", RobotTextScrubber.ScrubText("{Name_1} said {subpro_1} would come."));
		Assert.Equal("He is {Name_2}'s friend.", RobotTextScrubber.ScrubText("{Subpro_1} is {Name_2}'s friend."));
		// Reopening the menu shows the saved name and pronoun, and OK is there at once because
		// both are set.
		EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("CustomizeRobotsMenu");
		Engine.Step();
		Assert.Equal("Ada", Find("Robot1/NameBackground/Name").GetComponent<UILabel>().text);
		Assert.NotNull(Find("Robot1/PronounSelection/Pronoun2/Highlight"));
		Assert.NotNull(Find("Robot1/ButtonOK"));
		Assert.Empty(Engine.errors);
	}
}
