using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

/// <summary>
/// One chapter's progress. Levels are numbered from 1. Each level keeps the heart solutions found
/// (1 to 3 hearts, each at most once), whether its hint is unlocked and whether its intro and
/// outro have been viewed.
/// </summary>
[Serializable]
public class ChapterProgression : EMSimpleSerializableObject
{
	public const int NumLevels = 25;

	// Per level in the bit string: unlocked, 1-heart, 2-heart and 3-heart solutions, hint, intro, outro.
	private const int BitsPerLevel = 7;

	private int mLevelsUnlocked = 1;
	private Dictionary<int, List<int>> mHeartSolutions = new Dictionary<int, List<int>>();
	private HashSet<int> mHintsUnlocked = new HashSet<int>();
	private HashSet<int> mIntrosViewed = new HashSet<int>();
	private HashSet<int> mOutrosViewed = new HashSet<int>();

	public ChapterProgression()
	{
	}

	protected ChapterProgression(SerializationInfo info, StreamingContext context) : base(info, context) { }

	protected override void Serialize(SerializationInfo info)
	{
		info.AddValue("Progress", ProgressAsBitString());
	}

	protected override void Deserialize(SerializationInfo info)
	{
		ImportBitString(info.GetString("Progress"));
	}

	/// <summary>
	/// Completing a level unlocks the next one; hearts from 1 to 3 record that solution.
	/// </summary>
	public void AddProgressionForLevel(int level, int collectedHearts)
	{
		mLevelsUnlocked = Math.Max(mLevelsUnlocked, Math.Min(level + 1, NumLevels));
		if (collectedHearts >= 1 && collectedHearts <= 3)
		{
			List<int> solutions = HeartSolutionsForLevel(level);
			if (!solutions.Contains(collectedHearts))
			{
				solutions.Add(collectedHearts);
			}
		}
	}

	public int NumLevelsUnlocked()
	{
		return mLevelsUnlocked;
	}

	public List<int> HeartSolutionsForLevel(int level)
	{
		List<int> solutions;
		if (!mHeartSolutions.TryGetValue(level, out solutions))
		{
			solutions = new List<int>();
			mHeartSolutions[level] = solutions;
		}
		return solutions;
	}

	public void UnlockHintForLevel(int level)
	{
		mHintsUnlocked.Add(level);
	}

	public bool IsHintUnlockedForLevel(int level)
	{
		return mHintsUnlocked.Contains(level);
	}

	public void RegisterIntroViewedForLevel(int level)
	{
		mIntrosViewed.Add(level);
	}

	public bool HasIntroBeenViewedForLevel(int level)
	{
		return mIntrosViewed.Contains(level);
	}

	public void RegisterOutroViewedForLevel(int level)
	{
		mOutrosViewed.Add(level);
	}

	public bool HasOutroBeenViewedForLevel(int level)
	{
		return mOutrosViewed.Contains(level);
	}

	/// <summary>
	/// Seven '0'/'1' characters per level, levels 1 to 25 in order.
	/// </summary>
	public string ProgressAsBitString()
	{
		StringBuilder bits = new StringBuilder();
		for (int level = 1; level <= NumLevels; ++level)
		{
			List<int> solutions = HeartSolutionsForLevel(level);
			bits.Append(level <= mLevelsUnlocked ? '1' : '0');
			bits.Append(solutions.Contains(1) ? '1' : '0');
			bits.Append(solutions.Contains(2) ? '1' : '0');
			bits.Append(solutions.Contains(3) ? '1' : '0');
			bits.Append(mHintsUnlocked.Contains(level) ? '1' : '0');
			bits.Append(mIntrosViewed.Contains(level) ? '1' : '0');
			bits.Append(mOutrosViewed.Contains(level) ? '1' : '0');
		}
		return bits.ToString();
	}

	/// <summary>
	/// Adds the progress in the bit string to this one; a short string leaves the missing levels
	/// as they are.
	/// </summary>
	public void ImportBitString(string bits)
	{
		for (int level = 1; level <= NumLevels && level * BitsPerLevel <= bits.Length; ++level)
		{
			int offset = (level - 1) * BitsPerLevel;
			if (bits[offset] == '1')
			{
				mLevelsUnlocked = Math.Max(mLevelsUnlocked, level);
			}
			for (int hearts = 1; hearts <= 3; ++hearts)
			{
				if (bits[offset + hearts] == '1' && !HeartSolutionsForLevel(level).Contains(hearts))
				{
					HeartSolutionsForLevel(level).Add(hearts);
				}
			}
			if (bits[offset + 4] == '1')
			{
				mHintsUnlocked.Add(level);
			}
			if (bits[offset + 5] == '1')
			{
				mIntrosViewed.Add(level);
			}
			if (bits[offset + 6] == '1')
			{
				mOutrosViewed.Add(level);
			}
		}
	}
}
