using System;
using UnityEngine;

/// <summary>
/// Reports unlocked achievements to the social platform.
/// </summary>
public class AchievementHelper : MonoBehaviour
{
	void Start()
	{
		EMEventDispatcher.instance.RegisterEventListener("ACHIEVEMENT_UNLOCKED", OnAchievementUnlocked);
	}

	void OnDestroy()
	{
		EMEventDispatcher.instance.UnregisterEventListener("ACHIEVEMENT_UNLOCKED", OnAchievementUnlocked);
	}

	void OnAchievementUnlocked(string eventName, object data)
	{
		EMGameCenterService.instance.ReportAchievement((AchievementInfo.Achievement)data);
	}

	/// <summary>
	/// Reports every unlocked achievement again, after they were imported from a snapshot.
	/// </summary>
	public void UnlockedAchievementsInGameDataChanged()
	{
		PlayerProgression playerProgression = GetComponent<GameData>().playerProgression;
		foreach (AchievementInfo.Achievement achievement in Enum.GetValues(typeof(AchievementInfo.Achievement)))
		{
			if (playerProgression.IsAchievementUnlocked(achievement))
			{
				EMGameCenterService.instance.ReportAchievement(achievement);
			}
		}
	}
}
