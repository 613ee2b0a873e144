using System.Collections.Generic;
using Xunit;

public class ChapterProgressionTests
{
	[Fact]
	public void CompletingALevelUnlocksTheNextUpToTheLast()
	{
		ChapterProgression chapter = new ChapterProgression();
		Assert.Equal(1, chapter.NumLevelsUnlocked());
		chapter.AddProgressionForLevel(1, 0);
		Assert.Equal(2, chapter.NumLevelsUnlocked());
		chapter.AddProgressionForLevel(1, 3);
		Assert.Equal(2, chapter.NumLevelsUnlocked());
		chapter.AddProgressionForLevel(25, 0);
		Assert.Equal(25, chapter.NumLevelsUnlocked());
	}

	[Fact]
	public void EachHeartSolutionIsKeptOnce()
	{
		ChapterProgression chapter = new ChapterProgression();
		chapter.AddProgressionForLevel(4, 3);
		chapter.AddProgressionForLevel(4, 1);
		chapter.AddProgressionForLevel(4, 3);
		chapter.AddProgressionForLevel(4, 0);
		chapter.AddProgressionForLevel(4, 5);
		Assert.Equal(new List<int> { 3, 1 }, chapter.HeartSolutionsForLevel(4));
		Assert.Empty(chapter.HeartSolutionsForLevel(5));
	}

	[Fact]
	public void TheBitStringCarriesEverythingAcross()
	{
		ChapterProgression chapter = new ChapterProgression();
		chapter.AddProgressionForLevel(1, 1);
		chapter.AddProgressionForLevel(2, 2);
		chapter.AddProgressionForLevel(2, 3);
		chapter.UnlockHintForLevel(3);
		chapter.RegisterIntroViewedForLevel(1);
		chapter.RegisterOutroViewedForLevel(3);

		ChapterProgression copy = new ChapterProgression();
		copy.ImportBitString(chapter.ProgressAsBitString());
		Assert.Equal(chapter.ProgressAsBitString(), copy.ProgressAsBitString());
		Assert.Equal(3, copy.NumLevelsUnlocked());
		Assert.Equal(new List<int> { 2, 3 }, copy.HeartSolutionsForLevel(2));
		Assert.True(copy.IsHintUnlockedForLevel(3));
		Assert.False(copy.IsHintUnlockedForLevel(2));
		Assert.True(copy.HasIntroBeenViewedForLevel(1));
		Assert.True(copy.HasOutroBeenViewedForLevel(3));
		Assert.False(copy.HasOutroBeenViewedForLevel(1));
	}

	[Fact]
	public void ImportingAddsToTheProgressThereIs()
	{
		ChapterProgression chapter = new ChapterProgression();
		chapter.AddProgressionForLevel(5, 2);
		ChapterProgression other = new ChapterProgression();
		other.AddProgressionForLevel(2, 1);
		chapter.ImportBitString(other.ProgressAsBitString());
		Assert.Equal(6, chapter.NumLevelsUnlocked());
		Assert.Equal(new List<int> { 2 }, chapter.HeartSolutionsForLevel(5));
		Assert.Equal(new List<int> { 1 }, chapter.HeartSolutionsForLevel(2));
	}
}
