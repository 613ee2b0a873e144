/*
 * Forwards the sprite's handlers to the parent's Robot and to the SimFlowController on the scene
 * object named Level, both found in Start, so handlers that use them need Start to have run.
 */
using UnityEngine;

public class RobotSprite : MonoBehaviour
{
	private Robot mRobot;
	private SimFlowController mSimFlowController;

	private void Start()
	{
		mRobot = transform.parent.GetComponent<Robot>();
		mSimFlowController = GameObject.Find("Level").GetComponent<SimFlowController>();
	}

	public void OnStartupFinished()
	{
		mRobot.UpdateAnimationState(Robot.RobotAnimation.Idle, 1f);
	}

	public void OnPowerupBegan()
	{
		SoundManager.mainSoundManager.PostEvent("playRobotPowerUp");
	}

	public void OnIdleFinished()
	{
		mRobot.ResetIdleWaitTime(1f);
	}

	public void OnCelebrateFinished()
	{
		// Completion is reported unless the cinematic variable IGNORE_CELEBRATE_EVENT is set.
		if (!EMGame.mainGame.GetComponent<CinematicManager>().IsCinematicControlVariableSet("IGNORE_CELEBRATE_EVENT"))
		{
			mSimFlowController.CelebrationAnimationComplete();
		}
	}

	public void OnLamentFinished()
	{
		// A lament ends the celebration step only when the robot flags it as replacing one.
		if (mRobot.lamentReplacesCelebration)
		{
			mSimFlowController.CelebrationAnimationComplete();
		}
	}

	public void OnCaptureFinished()
	{
		// Turns the robot to face down (0, -1) before it returns to idle.
		mRobot.ChangeDirection(new Vector2(0f, -1f));
		mRobot.UpdateAnimationState(Robot.RobotAnimation.Idle, 1f);
	}

	public void Reset()
	{
	}
}
