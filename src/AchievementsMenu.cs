using System;
using UnityEngine;

/// <summary>
/// Lists every achievement in a grid of cells, each with its name and, once unlocked, the complete
/// icon.
/// </summary>
public class AchievementsMenu : MonoBehaviour
{
	public GameObject achievementCell;
	public UIGrid grid;

	void Start()
	{
		PlayerProgression playerProgression = EMGame.mainGame.GetComponent<GameData>().playerProgression;
		foreach (AchievementInfo.Achievement achievement in Enum.GetValues(typeof(AchievementInfo.Achievement)))
		{
			AchievementCellPopup cell = NGUITools.AddChild(grid.gameObject, achievementCell).GetComponent<AchievementCellPopup>();
			cell.achievement = achievement;
			if (playerProgression.IsAchievementUnlocked(achievement))
				cell.icon.spriteName = "UI_Icon_Achievement_Complete";
		}
		grid.Reposition();
	}
}
