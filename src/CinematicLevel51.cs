/*
 * Scripts Level_051 in two phases. First, Play hides tiles and hearts, brings robot_black and
 * robot_white in, shows two dialogs, then restores the tiles and lets the player run until both
 * robots reach stop tiles. Second, both robots leave through the goal teleporters, dragging and
 * capture are locked, and robot_edward appears frozen. Guard robots are then streamed from
 * teleporter_right to goal_teleporter_1 at 4-second intervals by StreamGuard coroutines that run
 * alongside Play while a non-blocking dialog is open. Stop sets the five flags Play raises to null
 * and stops all coroutines, including any StreamGuard still running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CinematicLevel51 : Cinematic 
{
	public void Stop()
	{
		SetCinematicControlVariable("DISABLE_VICTORY",        null);
		SetCinematicControlVariable("LEVEL_SUPPRESS_INTRO",   null);
		SetCinematicControlVariable("PREVENT_DRAG",           null);
		SetCinematicControlVariable("LEVEL_DISABLE_HUD",      null);
		SetCinematicControlVariable("DISABLE_CAPTURE",        null);
		StopAllCoroutines();
	}
	
	public IEnumerator Play(int startPoint = 0)
	{
		SetCinematicControlVariable("LEVEL_SUPPRESS_INTRO",   "true");
		yield return StartCoroutine(WaitForSceneToLoad("Level_051"));
		yield return StartCoroutine(WaitForSimFlowControllerToInitialize());
		SetCinematicControlVariable("DISABLE_VICTORY", "true");
		
		mControllableEntities = AllCinematicControllableEntities();
		SetupCinematicControllableVisibility();
		SetVisibilityOfAllManipulatableTiles(false);
		SetVisibilityOfAllHearts(false);
		
		yield return StartCoroutine(WaitForSceneToOpen("Level_051"));
		

		ShowRobotAtTeleporter("robot_black", "teleporter_left");
		ShowRobotAtTeleporter("robot_white", "teleporter_right");
		
		yield return StartCoroutine(WaitForElevatorIntroductionsToFinish());
		SetCinematicControlVariable("LEVEL_DISABLE_HUD",      "true");
		yield return StartCoroutine(ShowStewartDialog("[TEXT_051_01_XX]"));
		yield return StartCoroutine(ShowStewartDialog("[TEXT_051_02_XX]"));
		
		SetCinematicControlVariable("LEVEL_DISABLE_HUD",      null);
		SetVisibilityOfAllManipulatableTiles(true);
		SetVisibilityOfAllHearts(true);
		TakeSimulationSnapshot();
		
		yield return StartCoroutine(WaitForEntityToBeAtStopTile("robot_black"));		
		yield return StartCoroutine(WaitForEntityToBeAtStopTile("robot_white"));		
		
		SetCinematicControlVariable("LEVEL_DISABLE_HUD",      "true");
		// A 1-second pause follows both robots' arrival, then 2 seconds for their exit through the
		// goal teleporters before the guard phase begins.
		yield return new WaitForSeconds(1.0f);
		SetVisibilityOfAllManipulatableTiles(false);
		HideRobotAtTeleporter("robot_black", "goal_teleporter_0");
		HideRobotAtTeleporter("robot_white", "goal_teleporter_1");
		yield return new WaitForSeconds(2.0f);
		
		SetCinematicControlVariable("PREVENT_DRAG", "true");
		SetCinematicControlVariable("DISABLE_CAPTURE", "true");
		
		ShowEntity("red_left");
		ShowEntity("red_right");
		ShowEntity("blue_down_1");
		ShowEntity("blue_down_2");		
		ShowEntity("blue_left");
		ShowEntity("blue_right");
		ShowEntity("red_down_1");
		ShowEntity("red_down_2");
		
		
		StopSimulation();
		
		ShowRobotAtTeleporter("robot_edward", "teleporter_left");
		CinematicControllableEntity("robot_edward").GetComponent<Robot>().frozenForCinematic = true;
		
		StartSimulation();
		
		// Starting the coroutine by method name with one argument runs StreamGuard in parallel;
		// Play does not wait for it.
		StartCoroutine("StreamGuard", "robot_guard_1");
		yield return new WaitForSeconds(4.0f);
		ShowStewartDialogNonBlocking("[TEXT_051_03_XX]");
		
		StartCoroutine("StreamGuard", "robot_guard_2");
		yield return new WaitForSeconds(4.0f);
		
		// Guards 3 and 4 are started only if the dialog is still open at each check. For example,
		// if it is closed 6 seconds in, both checks fail and only guards 1 and 2 stream.
		if(IsStewartDialogOpen())
		{
			StartCoroutine("StreamGuard", "robot_guard_3");
			yield return new WaitForSeconds(4.0f);
		}
			
		if(IsStewartDialogOpen())
		{
			StartCoroutine("StreamGuard", "robot_guard_4");
			yield return new WaitForSeconds(4.0f);
		}
			
		// The StreamGuard coroutines are not waited for; Destroy(this) below ends any of them
		// still running.
		yield return StartCoroutine(WaitForStewartDialogToBeClosed());

			
		SetCinematicControlVariable("DISABLE_VICTORY", null);
		SetCinematicControlVariable("LEVEL_SUPPRESS_INTRO",   null);
		SetCinematicControlVariable("PREVENT_DRAG",           null);
		SetCinematicControlVariable("DISABLE_CAPTURE",        null);
		SetCinematicControlVariable("LEVEL_DISABLE_HUD",      null);
		
		GameObject.Find("Level").GetComponent<SimFlowController>().FinishLevel(false, true);
		GameObject.Find("Level").GetComponent<SimFlowController>().CelebrationAnimationComplete();

		Destroy(this);
		yield break;
	}
	
	/// <summary>
	/// Each guard is frozen and has bumping disabled before it appears. It is released only after
	/// the elevator intro, then frozen again when it reaches goal_teleporter_1 so it stays put
	/// while being hidden there.
	/// </summary>
	IEnumerator StreamGuard(string guardID)
	{
		CinematicControllableEntity(guardID).GetComponent<Robot>().frozenForCinematic = true;
        CinematicControllableEntity(guardID).GetComponent<Robot>().disableBump = true;
		ShowRobotAtTeleporter(guardID, "teleporter_right");
		yield return StartCoroutine(WaitForElevatorIntroductionsToFinish());
		CinematicControllableEntity(guardID).GetComponent<Robot>().frozenForCinematic = false;
		yield return StartCoroutine(WaitForEntityToBeAtCinematicTile (guardID, "goal_teleporter_1"));
		CinematicControllableEntity(guardID).GetComponent<Robot>().frozenForCinematic = true;
		HideRobotAtTeleporter(guardID, "goal_teleporter_1");
	}
}
