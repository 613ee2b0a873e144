/*
 * Scripts the end of Level_050. After the intro, Play waits for robot_black and then robot_white
 * to reach stop tiles, stops the simulation and removes all arrows. robot_red is then frozen,
 * turned to (0, -1) and set idle while the other two celebrate through two dialogs, and one more
 * run follows with maxSteps at 1. Afterwards robot_red is unfrozen, maxSteps returns to -1,
 * robot_white and robot_black are deactivated, and the level is finished. Stop undoes the three
 * flags, maxSteps and robot_red's freeze, with null checks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CinematicLevel50 : Cinematic 
{
	
	public void Stop()
	{
		SetCinematicControlVariable("DISABLE_VICTORY",        null);
		SetCinematicControlVariable("IGNORE_CELEBRATE_EVENT", null);
		SetCinematicControlVariable("LEVEL_DISABLE_HUD",      null);
		
		// The null checks let Stop run before the Level object or robot_red exists.
		GameObject level = GameObject.Find("Level");
		if(level != null)
		{
			level.GetComponent<SimFlowController>().maxSteps = -1;
		}
		GameObject robotRed = CinematicControllableEntity("robot_red");
		if(robotRed != null)
		{
			robotRed.GetComponent<Robot>().frozenForCinematic = false;
		}
		StopAllCoroutines();
	}
	
	public IEnumerator Play(int startPoint = 0)
	{
		yield return StartCoroutine(WaitForSceneToLoad("Level_050"));
		yield return StartCoroutine(WaitForSimFlowControllerToInitialize());
		SetCinematicControlVariable("DISABLE_VICTORY", "true");
		
		mControllableEntities = AllCinematicControllableEntities();
		SetupCinematicControllableVisibility();

		yield return StartCoroutine(WaitForIntroSequenceToFinish());
		TakeSimulationSnapshot();

		yield return StartCoroutine(WaitForEntityToBeAtStopTile("robot_black"));		
		yield return StartCoroutine(WaitForEntityToBeAtStopTile("robot_white"));
		StopSimulation();
		RemoveAllArrows();

		
		{
			CinematicControllableEntity("robot_red").GetComponent<Robot>().frozenForCinematic = true;
			CinematicControllableEntity("robot_red").GetComponent<Robot>().ChangeDirection(new Vector2(0, -1));
			CinematicControllableEntity("robot_red").GetComponent<Robot>().UpdateAnimationState( Robot.RobotAnimation.Idle, 1.0f );
			// These flags are raised together with the robot_red setup and all set to null again
			// just before FinishLevel.
			SetCinematicControlVariable("IGNORE_CELEBRATE_EVENT", "true");
			SetCinematicControlVariable("LEVEL_DISABLE_HUD", "true");
		}
		
		CinematicControllableEntity("robot_black").GetComponent<Robot>().UpdateAnimationState( Robot.RobotAnimation.Celebrate, 1.0f );
		CinematicControllableEntity("robot_white").GetComponent<Robot>().UpdateAnimationState( Robot.RobotAnimation.Celebrate, 1.0f );
		// A negative x scale mirrors robot_white horizontally while it celebrates.
		CinematicControllableEntity("robot_white").transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
		yield return StartCoroutine(ShowStewartDialog("[TEXT_050_02_XX]"));
		yield return StartCoroutine(ShowStewartDialog("[TEXT_050_03_XX]"));
		// This run is limited by maxSteps = 1 and happens while robot_red is still frozen; it is
		// unfrozen only after the stop.
		GameObject.Find("Level").GetComponent<SimFlowController>().maxSteps = 1;
		StartSimulation();
		yield return StartCoroutine(WaitForSimulationToSettle());
		StopSimulation();
		CinematicControllableEntity("robot_red").GetComponent<Robot>().frozenForCinematic = false;
		GameObject.Find("Level").GetComponent<SimFlowController>().maxSteps = -1;
		// SetActive(false) deactivates both robots' GameObjects before FinishLevel, and nothing
		// here reactivates them.
		CinematicControllableEntity("robot_white").SetActive(false);
		CinematicControllableEntity("robot_black").SetActive(false);
		SetCinematicControlVariable("DISABLE_VICTORY", null);
		SetCinematicControlVariable("IGNORE_CELEBRATE_EVENT", null);
		SetCinematicControlVariable("LEVEL_DISABLE_HUD", null);
		
		GameObject.Find("Level").GetComponent<SimFlowController>().FinishLevel(false, false);
		GameObject.Find("Level").GetComponent<SimFlowController>().CelebrationAnimationComplete();
		
		Destroy(this);
		yield break;
	}
}
