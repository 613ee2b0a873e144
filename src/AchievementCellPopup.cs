using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AchievementCellPopup : MonoBehaviour
{
	public AchievementInfo.Achievement achievement { get; set; }

	public UISprite icon;

	public UISprite iconBackground;

	public UILabel pointDescLabel;

	public UILabel pointValueLabel;

}
