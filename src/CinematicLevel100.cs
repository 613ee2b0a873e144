/*
 * Scripts the closing sequence of Level_100. After the level's intro, Play waits for robot_black
 * and then robot_white to reach a stop tile and stops the simulation. It then plays a run of
 * dialogs during which robot_white leaves through goal_teleporter_1 and robot_white_2 arrives at
 * the same teleporter. Finally both remaining robots are set celebrating, DISABLE_VICTORY is
 * released, and the level is finished through the SimFlowController on the Level object. Stop sets
 * four flags to null and stops this component's coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CinematicLevel100 : Cinematic 
{	
	public void Stop()
	{
		SetCinematicControlVariable("DISABLE_VICTORY",        null);
		SetCinematicControlVariable("IGNORE_CELEBRATE_EVENT", null);
		SetCinematicControlVariable("LEVEL_DISABLE_HUD",      null);
		SetCinematicControlVariable("LEVEL_SUPPRESS_INTRO",   null);
		StopAllCoroutines();
	}
	
	public IEnumerator Play(int startPoint = 0)
	{
		yield return StartCoroutine(WaitForSceneToLoad("Level_100"));
		yield return StartCoroutine(WaitForSimFlowControllerToInitialize());
		// DISABLE_VICTORY stays true across the whole scripted sequence and is set to null only
		// just before FinishLevel.
		SetCinematicControlVariable("DISABLE_VICTORY", "true");
		
		mControllableEntities = AllCinematicControllableEntities();
		SetupCinematicControllableVisibility();

		yield return StartCoroutine(WaitForSceneToOpen("Level_100"));
		yield return StartCoroutine(WaitForIntroSequenceToFinish());
		TakeSimulationSnapshot();
		// The HUD and intro flags are cleared only after the intro sequence has finished and the
		// snapshot is taken.
		SetCinematicControlVariable("LEVEL_DISABLE_HUD", null);
		SetCinematicControlVariable("LEVEL_SUPPRESS_INTRO",   null);
			
		// The waits are sequential, robot_black first and then robot_white, and the simulation
		// keeps running until both have arrived.
		yield return StartCoroutine(WaitForEntityToBeAtStopTile("robot_black"));		
		yield return StartCoroutine(WaitForEntityToBeAtStopTile("robot_white"));		
		StopSimulation();
		
		CinematicControllableEntity("robot_black").GetComponent<Robot>().ChangeDirection(new Vector2(1, 0));
		CinematicControllableEntity("robot_white").GetComponent<Robot>().ChangeDirection(new Vector2(-1, 0));
		
		SetVisibilityOfAllManipulatableTiles(false);
		yield return StartCoroutine(ShowStewartDialog("[TEXT_100_02_XX]"));
		CinematicControllableEntity("robot_white").GetComponent<Robot>().ChangeDirection(new Vector2(0, -1));
		
		HideRobotAtTeleporter("robot_white", "goal_teleporter_1");
		
		// There is a fixed 3-second gap between robot_white leaving and robot_white_2 appearing at
		// the same teleporter.
		yield return new WaitForSeconds(3.0f);
		
		ShowRobotAtTeleporter("robot_white_2", "goal_teleporter_1");
		yield return StartCoroutine(WaitForElevatorIntroductionsToFinish());
		
		CinematicControllableEntity("robot_white_2").GetComponent<Robot>().ChangeDirection(new Vector2(-1, 0));
		
		yield return StartCoroutine(ShowStewartDialog("[TEXT_100_03_XX]"));
		
		yield return StartCoroutine(ShowStewartDialog("[TEXT_100_04_XX]"));
		yield return StartCoroutine(ShowStewartDialog("[TEXT_100_05_XX]"));
		
		yield return StartCoroutine(ShowStewartDialog("[TEXT_100_06_XX]"));
		yield return StartCoroutine(ShowStewartDialog("[TEXT_100_07_XX]"));
		
		CinematicControllableEntity("robot_black").GetComponent<Robot>().UpdateAnimationState( Robot.RobotAnimation.Celebrate, 1.0f );
		CinematicControllableEntity("robot_white_2").GetComponent<Robot>().UpdateAnimationState( Robot.RobotAnimation.Celebrate, 1.0f );
		// A negative x scale mirrors robot_white_2 horizontally.
		CinematicControllableEntity("robot_white_2").transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
		
		SetCinematicControlVariable("DISABLE_VICTORY", null);
		
		
		// Level is looked up by name at call time, after DISABLE_VICTORY has been cleared.
		GameObject.Find("Level").GetComponent<SimFlowController>().FinishLevel(false, true);
		Destroy(this);
		yield break;
	}
}
