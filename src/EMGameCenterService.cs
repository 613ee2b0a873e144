/*
 * Collects achievements to report. Each time Update is called, it signs the player in if needed,
 * then sends every pending achievement as 100 percent complete and empties the list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sends achievement reports to the active social platform, signing the player in first.
/// </summary>
public class EMGameCenterService
{
	private static EMGameCenterService mInstance;
	public static EMGameCenterService instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = new EMGameCenterService();
			}
			return mInstance;
		}
	}

	private List<AchievementInfo.Achievement> mPendingReports = new List<AchievementInfo.Achievement>();
	private bool mAuthenticating;

	public void ReportAchievement(AchievementInfo.Achievement achievement)
	{
		// An achievement reported twice before sending is sent once.
		if (!mPendingReports.Contains(achievement))
		{
			mPendingReports.Add(achievement);
		}
	}

	public void Update()
	{
		if (mPendingReports.Count == 0 || mAuthenticating)
		{
			return;
		}
		if (!Social.localUser.authenticated)
		{
			mAuthenticating = true;
			// The callback clears the flag whatever the outcome, so a failed sign-in is retried on
			// a later Update while reports wait.
			Social.localUser.Authenticate(success => mAuthenticating = false);
			return;
		}
		foreach (AchievementInfo.Achievement achievement in mPendingReports)
		{
			Social.ReportProgress("rnlt.achievement." + achievement, 100.0, null);
		}
		mPendingReports.Clear();
	}
}
