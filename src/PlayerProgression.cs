/*
 * Holds one player's saved game state: the two robot names and pronouns, the hint count, audio and
 * notification toggles, dialog flags, a per-chapter progression map and an achievement bitmask.
 * The chapter methods look up a ChapterProgression by chapter number and pass the call on to it,
 * returning a neutral value when the chapter is absent. Serialize and Deserialize write and read
 * every field under fixed string keys, so a key renamed in one must be renamed in the other.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

[Serializable]
public class PlayerProgression : EMSimpleSerializableObject
{
	/// <summary>
	/// Pronouns are saved as integers and cast back on load, so reordering or inserting members
	/// changes what existing save data decodes to.
	/// </summary>
	public enum RobotPronoun
	{
		None,
		She,
		He,
		They,
		Xie,
		Ey,
		Xe
	}
	
	private string mRobot1Name;
	private string mRobot2Name;
	
	private PlayerProgression.RobotPronoun mRobot1Pronoun;
	private PlayerProgression.RobotPronoun mRobot2Pronoun;
	
	private int mHints;
	
    
	private bool mNotificationsEnabled = true;
	private bool mSoundEnabled = true;
	private bool mMusicEnabled = true;
	
	private string mLastRatedVersion = String.Empty;
	
	private bool mExtrasUnlocked;
	
	/// <summary>
	/// A chapter counts as unlocked exactly when its number is a key here; the value holds that
	/// chapter's level progress.
	/// </summary>
	private Dictionary<int, ChapterProgression> mChapterProgression;
	
	private int mLevelsSinceAppVersionChange;
	
	private bool mAppUpdateDialogShown;
	
	/// <summary>
	/// Bitmask with one bit per achievement value, e.g. achievement 3 is stored as bit value 1
	/// &lt;&lt; 3 = 8.
	/// </summary>
	private int mUnlockedAchievements;
	
	private bool mToBeContinuedDialogShown;
	
	private bool mHasSpentMoney;
	
	public int hints
	{
		get { return mHints; }
		set { mHints = value; }
	}
	
	public bool extrasUnlocked
	{
		get { return mExtrasUnlocked; }
		set { mExtrasUnlocked = value; }
	}
	
	public string robot1Name
	{
		get { return mRobot1Name; }
		set { mRobot1Name = value; }
	}
	
	public string robot2Name
	{
		get { return mRobot2Name; }
		set { mRobot2Name = value; }
	}
	
	public PlayerProgression.RobotPronoun robot1Pronoun
	{
		get { return mRobot1Pronoun; }
		set { mRobot1Pronoun = value; }
	}
	
	public PlayerProgression.RobotPronoun robot2Pronoun
	{
		get { return mRobot2Pronoun; }
		set { mRobot2Pronoun = value; }
	}
	
	public bool notificationsEnabled
	{
		get { return mNotificationsEnabled; }
		set { mNotificationsEnabled = value; }
	}
	
	public bool musicEnabled
	{
		get { return mMusicEnabled; }
		set { 
			mMusicEnabled = value;
			// Raised on every assignment, even when the value is unchanged, so listeners can
			// reapply the volume.
			EMEventDispatcher.instance.FireEvent("MUSIC_VOLUME_CHANGED", null);  
		}
	}
	
	public bool soundEnabled
	{
		get { return mSoundEnabled; }
		set {
			mSoundEnabled = value;
			EMEventDispatcher.instance.FireEvent("SFX_VOLUME_CHANGED", null);
		}
	}
	
	public string lastRatedVersion
	{
		get { return mLastRatedVersion; }
		set { mLastRatedVersion = value; }
	}
	
	public int levelsSinceAppVersionChange
	{
		get { return mLevelsSinceAppVersionChange; }
		set { mLevelsSinceAppVersionChange = value; }
	}
	
	public bool appUpdateDialogShown
	{
		get { return mAppUpdateDialogShown; }
		set { mAppUpdateDialogShown = value; }	
	}
	
	public int unlockedAchievements
	{
		get { return mUnlockedAchievements; }
	}
	
	public bool toBeContinuedDialogShown
	{
		get { return mToBeContinuedDialogShown; }
		set { mToBeContinuedDialogShown = value; }	
	}
	
	public bool hasSpentMoney
	{
		get { return mHasSpentMoney; }
		set { mHasSpentMoney = value; }	
	}
	
	/// <summary>
	/// Deserialization constructor; it sets no fields itself and leaves all loading to the base
	/// class.
	/// </summary>
	protected PlayerProgression(SerializationInfo info, StreamingContext context) : base (info, context) { }
	
	public PlayerProgression()
	{
		// Starting hints come from the "initial_hints" setting, or 0 when it is absent.
		mHints = EMSettings.instance.IntValue("initial_hints", 0);
		mChapterProgression = new Dictionary<int, ChapterProgression>();
		// Chapter 1 starts unlocked for a new player.
		mChapterProgression[1] = new ChapterProgression();
	}
	
	protected override void Serialize(SerializationInfo info)
	{
		info.AddValue("Robot1Name", mRobot1Name);
		info.AddValue("Robot2Name", mRobot2Name);
		
		info.AddValue("Robot1Pronoun", mRobot1Pronoun);
		info.AddValue("Robot2Pronoun", mRobot2Pronoun);
		
		info.AddValue("Hints", mHints);
		
        
		// The dictionary is wrapped in EMSerializableDictionary, and Deserialize unwraps the same
		// type.
		info.AddValue("ChapterProgression", new EMSerializableDictionary<int, ChapterProgression>(mChapterProgression));
		
		info.AddValue("ExtrasUnlocked", mExtrasUnlocked);
		info.AddValue("NotificationsEnabled", mNotificationsEnabled);
		info.AddValue("SoundEnabled", mSoundEnabled);
		info.AddValue("MusicEnabled", mMusicEnabled);
		info.AddValue("LastRatedVersion", mLastRatedVersion);
		info.AddValue("LevelsSinceAppVersionChange", mLevelsSinceAppVersionChange);
		info.AddValue("AppUpdateDialogShown", mAppUpdateDialogShown);
		info.AddValue("UnlockedAchievements", mUnlockedAchievements);
		info.AddValue("ToBeContinuedDialogShown", mToBeContinuedDialogShown);
		info.AddValue("HasSpentMoney", mHasSpentMoney);
	}
	
	protected override void Deserialize(SerializationInfo info)
	{
		mRobot1Name = info.GetString("Robot1Name");
		mRobot2Name = info.GetString("Robot2Name");
		
		// Stored as an integer and cast back, so it relies on the enum order.
		mRobot1Pronoun = (RobotPronoun)info.GetInt32("Robot1Pronoun");
		mRobot2Pronoun = (RobotPronoun)info.GetInt32("Robot2Pronoun");
		
		mHints = info.GetInt32("Hints");
		
        
		EMSerializableDictionary<int, ChapterProgression> chapterProgressionDictionary = this.GetComplexValueFromSerializationInfo<EMSerializableDictionary<int, ChapterProgression>>("ChapterProgression");
		
		// When the stored dictionary is null, mChapterProgression keeps whatever value it already
		// had.
		if (chapterProgressionDictionary != null)
		{
			mChapterProgression = chapterProgressionDictionary.dictionary;
		}
		
		mExtrasUnlocked = info.GetBoolean("ExtrasUnlocked");
		mNotificationsEnabled = info.GetBoolean("NotificationsEnabled");
		// Assigned through the properties rather than the fields, so loading also fires the SFX
		// and music volume events.
		soundEnabled = info.GetBoolean("SoundEnabled");
		musicEnabled = info.GetBoolean("MusicEnabled");
		mLastRatedVersion = info.GetString("LastRatedVersion");
		mLevelsSinceAppVersionChange = info.GetInt32("LevelsSinceAppVersionChange");
		mAppUpdateDialogShown = info.GetBoolean("AppUpdateDialogShown");
		mUnlockedAchievements = info.GetInt32("UnlockedAchievements");
		
/// @cond exclude from doxygen
		#region BackwardsCompatibility
		if (SerializationInfoKeyExists(info, "ToBeContinuedDialogShown"))
		{
		  // Older saves lack this key, and GetBoolean throws on a missing key, so the existence
		  // check keeps those saves loading with the flag left false.
		  mToBeContinuedDialogShown = info.GetBoolean("ToBeContinuedDialogShown");
		}
		
		if (SerializationInfoKeyExists(info, "HasSpentMoney"))
		{
		  // Same guard as above; in saves without this key the flag stays false.
		  mHasSpentMoney = info.GetBoolean("HasSpentMoney");
		}
		#endregion
/// @endcond
	}
	
	/// <summary>
	/// Returns null for a chapter that is not unlocked.
	/// </summary>
	public ChapterProgression ProgressionForChapter(int chapter)
	{
		ChapterProgression retChapterProg = null;
		
		mChapterProgression.TryGetValue(chapter, out retChapterProg);
		
		return retChapterProg;
	}
	
	/// <summary>
	/// Completing a level in a chapter with no entry creates that entry, which also marks the
	/// chapter as unlocked.
	/// </summary>
	public void RegisterLevelComplete(int chapter, int level, int collectedHearts)
	{
		ChapterProgression chapterProgression = null;
		
		mChapterProgression.TryGetValue(chapter, out chapterProgression);
		
		if (chapterProgression == null)
		{
			chapterProgression = new ChapterProgression();
			mChapterProgression[chapter] = chapterProgression;
		}
		
		chapterProgression.AddProgressionForLevel(level, collectedHearts);
	}
	
	public bool IsChapterUnlocked(int chapter)
	{
		return mChapterProgression.ContainsKey(chapter);
	}
	
	/// <summary>
	/// Leaves an existing chapter's progress untouched; only a missing entry is created.
	/// </summary>
	public void UnlockChapter(int chapter)
	{
		if (!IsChapterUnlocked(chapter))
		{
			mChapterProgression[chapter] = new ChapterProgression();
		}
	}
	
	/// <summary>
	/// Returns 0 for a locked chapter.
	/// </summary>
	public int NumLevelsUnlocked(int chapter)
	{
		ChapterProgression chapterProgression = null;
		
		mChapterProgression.TryGetValue(chapter, out chapterProgression);
		
		if (chapterProgression != null)
		{
			return chapterProgression.NumLevelsUnlocked();
		}

		return 0;
	}
	
	/// <summary>
	/// A locked chapter yields an empty list, not null.
	/// </summary>
	public List<int> HeartSolutionsForLevel(int chapter, int level)
	{
		ChapterProgression chapterProgression = null;
		
		mChapterProgression.TryGetValue(chapter, out chapterProgression);
		
		if (chapterProgression != null)
		{
			return chapterProgression.HeartSolutionsForLevel(level);
		}
		
		return new List<int>();
	}
	
	/// <summary>
	/// Tallies the heart values of every recorded solution across levels 1 to NumLevelsUnlocked of
	/// the chapter. For example, levels with solutions [1, 3] and [3] give oneHeart = 1, twoHeart =
	/// 0, threeHeart = 2. Values other than 1, 2 or 3 are not counted, and a locked chapter returns
	/// three zeros.
	/// </summary>
	public void NumSolutionsForChapter(int chapter, out int oneHeart, out int twoHeart, out int threeHeart)
	{
		oneHeart = 0;
		
		twoHeart = 0;
		
		threeHeart = 0;
		
		ChapterProgression chapterProgression = null;
		
		mChapterProgression.TryGetValue(chapter, out chapterProgression);
		
		if (chapterProgression != null)
		{
			for (int i = 0; i < chapterProgression.NumLevelsUnlocked(); ++i)
			{
				// Levels are numbered from 1, so loop index i maps to level i + 1.
				List<int> solutions = chapterProgression.HeartSolutionsForLevel(i + 1);
				
				for (int j = 0; j < solutions.Count; ++j)
				{
					if (solutions[j] == 1)
					{
						++oneHeart;
					}
					else if (solutions[j] == 2)
					{
						++twoHeart;
					}
					else if (solutions[j] == 3)
					{
						++threeHeart;
					}
				}
			}
		}
		
	}
	
	/// <summary>
	/// Does nothing for a locked chapter; unlike RegisterLevelComplete, it does not create an
	/// entry.
	/// </summary>
	public void UnlockHintForLevel(int chapter, int level)
	{
		ChapterProgression chapterProgression = null;
		
		mChapterProgression.TryGetValue(chapter, out chapterProgression);
		
		if (chapterProgression != null)
		{
			chapterProgression.UnlockHintForLevel(level);
		}
	}
	
	/// <summary>
	/// A locked chapter reports no hint as unlocked.
	/// </summary>
	public bool IsHintUnlockedForLevel(int chapter, int level)
	{
		ChapterProgression chapterProgression = null;
		
		mChapterProgression.TryGetValue(chapter, out chapterProgression);
		
		if (chapterProgression != null)
		{
			return chapterProgression.IsHintUnlockedForLevel(level);
		}
		
		return false;
	}
	
	/// <summary>
	/// Silently ignored when the chapter has no entry.
	/// </summary>
	public void RegisterIntroViewedForLevel(int chapter, int level)
	{
		ChapterProgression chapterProgression = null;
		
		mChapterProgression.TryGetValue(chapter, out chapterProgression);
		
		if (chapterProgression != null)
		{
			chapterProgression.RegisterIntroViewedForLevel(level);
		}
	}
	
	/// <summary>
	/// Returns false for a locked chapter.
	/// </summary>
	public bool HasIntroBeenViewedForLevel(int chapter, int level)
	{
		ChapterProgression chapterProgression = null;
		
		mChapterProgression.TryGetValue(chapter, out chapterProgression);
		
		if (chapterProgression != null)
		{
			return chapterProgression.HasIntroBeenViewedForLevel(level);
		}
		
		return false;
	}
	
	/// <summary>
	/// Silently ignored when the chapter has no entry.
	/// </summary>
	public void RegisterOutroViewedForLevel(int chapter, int level)
	{
		ChapterProgression chapterProgression = null;
		
		mChapterProgression.TryGetValue(chapter, out chapterProgression);
		
		if (chapterProgression != null)
		{
			chapterProgression.RegisterOutroViewedForLevel(level);
		}
	}
	
	/// <summary>
	/// Returns false for a locked chapter.
	/// </summary>
	public bool HasOutroBeenViewedForLevel(int chapter, int level)
	{
		ChapterProgression chapterProgression = null;
		
		mChapterProgression.TryGetValue(chapter, out chapterProgression);
		
		if (chapterProgression != null)
		{
			return chapterProgression.HasOutroBeenViewedForLevel(level);
		}
		
		return false;
	}
	
	
	
	/// <summary>
	/// Removes every entry, chapter 1 included, so afterwards IsChapterUnlocked is false for every
	/// chapter until one is unlocked again.
	/// </summary>
	public void ClearChapterProgression()
	{
		mChapterProgression.Clear();
	}
	
	/// <summary>
	/// Reads the old state before setting the bit, so ACHIEVEMENT_UNLOCKED fires only on the first
	/// unlock and repeat calls stay quiet.
	/// </summary>
	public void UnlockAchievement(AchievementInfo.Achievement achievement)
	{
		bool wasUnlocked = IsAchievementUnlocked(achievement);
		
		// The value is masked to its low five bits to keep the shift within a 32-bit int, e.g.
		// achievement 5 sets bit value 32.
		mUnlockedAchievements |= 1 << ((int)achievement & 31);
		
		if (!wasUnlocked)
		{
			EMEventDispatcher.instance.FireEvent("ACHIEVEMENT_UNLOCKED", achievement);
		}
	}
	
	public bool IsAchievementUnlocked(AchievementInfo.Achievement achievement)
	{
		int achievementBit = 1 << (int)achievement;
		
		return ((mUnlockedAchievements & achievementBit) != 0);
	}
	
	/// <summary>
	/// Merges the bits by OR, so achievements already unlocked here are kept. No
	/// ACHIEVEMENT_UNLOCKED events are fired for the imported bits.
	/// </summary>
	public void ImportUnlockedAchievements(int allAchievements)
	{
		mUnlockedAchievements |= allAchievements;
	}
	
	/// <summary>
	/// Resets the mask without firing any event.
	/// </summary>
	public void ClearUnlockedAchievements()
	{
		mUnlockedAchievements = 0;
	}
	
}
