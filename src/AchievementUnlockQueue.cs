/*
 * Listens for achievement-unlocked events and shows each distinct achievement as a popup, one at a
 * time. The popup slides down from above the screen, holds for two seconds of real time while its
 * icon animates, then slides back up and is destroyed. After that the first remaining queued
 * achievement is shown. Tween finished callbacks and the hold countdown in Update move each popup
 * through these phases. A popup counts as busy while mCurrentAchievementDisplay is non-null.
 */
using UnityEngine;
using System.Collections.Generic;

public class AchievementUnlockQueue : MonoBehaviour
{
    /// <summary>
    /// Holds the achievement on screen plus any waiting ones; an entry leaves the list only when
    /// its popup slides away or Cleanup runs.
    /// </summary>
    private List<AchievementInfo.Achievement> mUnlockedAchievements = new List<AchievementInfo.Achievement>();
    /// <summary>
    /// Distance moved down on arrival and up on exit, so the popup ends where it was first placed.
    /// </summary>
    private const float mSlideAmount = 280f;
    public GameObject achievementCell;

    private GameObject mCurrentAchievementDisplay;
    private AchievementInfo.Achievement mCurrentAchievement;
    /// <summary>
    /// Seconds left in the hold phase; while positive, Update counts it down and drives the icon
    /// animation.
    /// </summary>
    private double mHoldTimer = 0;

    private void ShowAchievementUnlock(AchievementInfo.Achievement achievement)
    {
        // An achievement that is already showing or waiting is ignored, so it is neither logged
        // nor shown twice.
        if(mUnlockedAchievements.Contains(achievement)) // already on the list
            return;
        EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("progress_achievement_unlocked", "achievement", achievement.ToString());
        mUnlockedAchievements.Add(achievement);
        // When a popup is busy, the entry just waits in the list until TryNextAchievement reaches
        // it.
        if(mCurrentAchievementDisplay == null)  // play animation now if no achievement is being displayed
            ShowAchievementUnlockAnimation(achievement);
    }

	// Use this for initialization
	void Start ()
    {
        EMEventDispatcher.instance.RegisterEventListener("ACHIEVEMENT_UNLOCKED", OnEvent);
	}

    void OnDestroy()
    {
        // Pairs with the registration in Start so the dispatcher stops calling into a destroyed
        // object.
        EMEventDispatcher.instance.UnregisterEventListener("ACHIEVEMENT_UNLOCKED", OnEvent);
    }

    void OnEvent(string eventName, System.Object data)
    {
        // The cast throws if the event carries anything but an Achievement.
        AchievementInfo.Achievement achievement = (AchievementInfo.Achievement)data;
        ShowAchievementUnlock(achievement);
    }

    private void ShowAchievementUnlockAnimation(AchievementInfo.Achievement achievement)
    {
        mCurrentAchievement = achievement;
        mCurrentAchievementDisplay = NGUITools.AddChild(UIRoot.list[0].gameObject, achievementCell);
        // Its own panel lets BringForward raise this popup's depth above other UI.
        mCurrentAchievementDisplay.AddComponent<UIPanel>();
        mCurrentAchievementDisplay.transform.localScale = Vector3.one;
        mCurrentAchievementDisplay.GetComponent<AchievementCellPopup>().achievement = achievement;
        NGUITools.BringForward(mCurrentAchievementDisplay);
        // Starts the popup above the top edge: half the root's active height plus 100 units. With
        // activeHeight 1536, y rises by 868.
        mCurrentAchievementDisplay.transform.localPosition = new Vector3(mCurrentAchievementDisplay.transform.localPosition.x, mCurrentAchievementDisplay.transform.localPosition.y + UIRoot.list[0].activeHeight / 2f + 100f, mCurrentAchievementDisplay.transform.localPosition.z);
        TweenPosition.Begin(mCurrentAchievementDisplay, 0.5f,  mCurrentAchievementDisplay.transform.localPosition - new Vector3(0, mSlideAmount, 0)).AddOnFinished(new EventDelegate.Callback(OnDisplaySlideDownFinished));
    }

    private void OnDisplaySlideDownFinished()
    {
        // Detaches this callback so the tweener is not left calling it again.
        UITweener.current.RemoveOnFinished(new EventDelegate(this, "OnDisplaySlideDownFinished"));
        // Starts the two-second hold that Update counts down.
        mHoldTimer = 2;
    }

    private void OnDisplayHoldFinished()
    {
        // Cleanup may already have destroyed the popup.
        if(mCurrentAchievementDisplay == null)
            return;
        TweenPosition.Begin(mCurrentAchievementDisplay, 0.5f, mCurrentAchievementDisplay.transform.localPosition + new Vector3(0, mSlideAmount, 0)).AddOnFinished(new EventDelegate.Callback(OnDisplaySlideUpFinished));
    }

    private void OnDisplaySlideUpFinished()
    {
        Destroy(mCurrentAchievementDisplay);
        mCurrentAchievementDisplay = null;
        // Drops the finished achievement before picking the next one, so it isn't shown again.
        mUnlockedAchievements.Remove(mCurrentAchievement);
        TryNextAchievement();
    }

    private void TryNextAchievement()
    {
        if(mUnlockedAchievements.Count > 0)
            ShowAchievementUnlockAnimation(mUnlockedAchievements[0]);
    }

	// Update is called once per frame
	void Update ()
    {
        // Re-raised every frame so UI opened later cannot cover the popup.
        if(mCurrentAchievementDisplay != null)
            NGUITools.BringForward(mCurrentAchievementDisplay);

	    if(mHoldTimer > 0)
        {
            // Real-time delta keeps the hold running even when game time is paused or scaled.
            mHoldTimer -= RealTime.deltaTime;

            // On the crossing frame, UpdateHoldAnimation below sees a timer of 1 or less and
            // resets the icon to rest.
            if(mHoldTimer <= 0)
                OnDisplayHoldFinished();

            UpdateHoldAnimation();
        }
	}

    private void UpdateHoldAnimation()
    {
        if(mCurrentAchievementDisplay == null)
            return;

        var popup = mCurrentAchievementDisplay.GetComponent<AchievementCellPopup>();

        if(popup == null)
            return;

        // From 2 to 1.5 seconds left the icon fades in and grows; from 1.5 to 1 it settles back;
        // below 1 it rests and the point labels appear.
        if(mHoldTimer > 1)
        {
            const float bounceScale = 1.25f;
            const float iconRestScale = 1;
            float scale = iconRestScale;

            if(mHoldTimer > 1.5)
            {
                // At 1.75 seconds left, alpha is (0.5 - 0.25) * 2 = 0.5 and scale is 1.125; at 1.5
                // seconds alpha reaches 1 and scale 1.25.
                float alpha = (0.5f - ((float)mHoldTimer - 1.5f)) * 2;
                scale = iconRestScale + (bounceScale-iconRestScale) * alpha;
                popup.icon.alpha = alpha;
            }
            else
            {
                popup.icon.spriteName = "UI_Icon_Achievement_Complete";
                popup.icon.alpha = 1;
                // Between 1.5 and 1 second left, the icon settles from 1.25 back to 1; at 1.25,
                // the progress is 0.5 and scale is 1.125.
                float settleProgress = (1.5f - (float)mHoldTimer) * 2;
                scale = bounceScale + (iconRestScale-bounceScale) * settleProgress;
            }

            // Keeps the scale between 0 and the bounce maximum.
            scale = Mathf.Max(0, Mathf.Min(scale, bounceScale));
            popup.icon.transform.localScale = new Vector3(scale, scale, 1);
        }
        else
        {
            popup.icon.transform.localScale = Vector3.one;
            popup.icon.alpha = 1;
            popup.pointDescLabel.gameObject.SetActive(true);
            popup.pointValueLabel.gameObject.SetActive(true);
        }

        // The background copies the icon's scale so both animate together.
        popup.iconBackground.transform.localScale = popup.icon.transform.localScale;
    }

    /// <summary>
    /// Cleanup the achievement queue.
    /// </summary>
    public void Cleanup()
    {
        if (mCurrentAchievementDisplay != null)
        {
            // The queued achievements stay in the list; the hold timer stops with the popup.
            CancelInvoke();
            // Zeroing the timer stops Update from counting down, so no slide-up is started for the
            // destroyed popup.
            mHoldTimer = 0;
            Destroy(mCurrentAchievementDisplay);
            mCurrentAchievementDisplay = null;
            mUnlockedAchievements.Remove(mCurrentAchievement);
        }
    }
}
