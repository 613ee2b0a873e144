using UnityEngine;

/// <summary>
/// The toast shown for an unlocked achievement: its name, its points and its icon.
/// </summary>
public class AchievementCellPopup : MonoBehaviour
{
	public UISprite icon;
	public UISprite iconBackground;
	public UILabel nameLabel;
	public UILabel pointDescLabel;
	public UILabel pointValueLabel;

	private AchievementInfo.Achievement mAchievement;

	public AchievementInfo.Achievement achievement
	{
		get { return mAchievement; }
		set
		{
			mAchievement = value;
			nameLabel.text = Localization.Get("[ACHIEVEMENT_" + value.ToString().ToUpper() + "]");
			icon.spriteName = "UI_Icon_Achievement_" + value;
			// The points are shown once the icon has settled.
			pointDescLabel.gameObject.SetActive(false);
			pointValueLabel.gameObject.SetActive(false);
		}
	}
}
