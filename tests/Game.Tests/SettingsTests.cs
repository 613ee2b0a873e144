/*
 * Checks how EMSettings reads JSON setting collections from a resources folder. Here the folder is
 * redirected into the test's save folder and filled by the constructor. Two collections define
 * "speed" with different base, pad and tall values, and the tests that read it set the Screen size
 * first because the choice depends on it. Dispose restores the folder before the base teardown.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SettingsTests : GameTest
{
	/// <summary>
	/// The shipped folder is kept so Dispose can put it back for later tests.
	/// </summary>
	private readonly string mShippedResources = Views.resourcesFolder;

	public SettingsTests()
	{
		Views.resourcesFolder = Path.Combine(saveFolder, "Resources");
		Directory.CreateDirectory(Path.Combine(Views.resourcesFolder, "EMSettings"));
		Write("A_Older", "{ \"name\": \"speed\", \"baseValue\": \"1\", \"padValue\": \"2\", \"tallValue\": \"3\" }, { \"name\": \"only_older\", \"baseValue\": \"old\" }");
		Write("B_Newer", "{ \"name\": \"speed\", \"baseValue\": \"10\", \"padValue\": \"\", \"tallValue\": \"30\" }");
	}

	public override void Dispose()
	{
		Views.resourcesFolder = mShippedResources;
		base.Dispose();
	}

	private void Write(string name, string settings)
	{
		// Wraps the given entries in an EMSettingCollection object and writes it as name.json in
		// the EMSettings folder.
		File.WriteAllText(Path.Combine(Views.resourcesFolder, "EMSettings", name + ".json"),
			"{ \"type\": \"EMSettingCollection\", \"fields\": { \"settings\": [ " + settings + " ] } }");
	}

	[Fact]
	public void TheNewestCollectionWinsAndTheScreenPicksTheValue()
	{
		Screen.width = 1136;
		Screen.height = 640;
		// At 1136×640 the tall value is used, and B_Newer's 30 overrides A_Older's 3. A name that
		// only A_Older defines still resolves.
		Assert.Equal(30, EMSettings.instance.IntValue("speed"));
		Assert.Equal("old", EMSettings.instance.StringValue("only_older"));
	}

	[Fact]
	public void AnEmptyPadValueFallsBackToTheBaseValue()
	{
		Screen.width = 1024;
		Screen.height = 768;
		// At 1024×768 the pad value is used, but B_Newer leaves it empty, so the base value 10 is
		// returned instead of A_Older's 2. At 960×768 the result is also 10.
		Assert.Equal(10f, EMSettings.instance.FloatValue("speed"));
		Screen.width = 960;
		Assert.Equal(10, EMSettings.instance.IntValue("speed"));
	}

	[Fact]
	public void ADecimalSettingReadsTheSameInEveryCulture()
	{
		Write("C_Decimal", "{ \"name\": \"ratio\", \"baseValue\": \"0.5\" }");
		// The "0.5" string must parse as 0.5 under de-DE, whatever the current culture is.
		InCulture("de-DE", () => Assert.Equal(0.5f, EMSettings.instance.FloatValue("ratio"))); // a comma before the decimals
	}

	[Fact]
	public void AMissingSettingGivesTheDefault()
	{
		// Missing names return the default passed in, or null for a string.
		Assert.Equal(4, EMSettings.instance.IntValue("missing", 4));
		Assert.Equal(0.5f, EMSettings.instance.FloatValue("missing", 0.5f));
		Assert.Null(EMSettings.instance.StringValue("missing"));
	}
}
