/*
 * Scripts an interruption in Level_025. During play, Play waits for robot_black to reach a stop
 * tile and for the simulation to settle, then locks dragging, dialogs and the play button and
 * removes all arrows. It replays three scripted simulation rounds in which gray robots enter
 * through the teleporters, with the arrow and stop tiles shifted by the same (0, -2) arguments
 * after each round. It then plays robot_black's lament animation between two dialogs and finishes
 * the level. Stop and the end of Play set the same four flags to null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CinematicLevel25 : Cinematic 
{
	
	
	public void Stop()
	{
		SetCinematicControlVariable("DISABLE_VICTORY",        null);
		SetCinematicControlVariable("LEVEL_DISABLE_PLAY",     null);
		SetCinematicControlVariable("DISABLE_DIALOGS",        null);
		SetCinematicControlVariable("PREVENT_DRAG",           null);
		StopAllCoroutines();
	}
	
	public IEnumerator Play(int startPoint = 0)
	{
		yield return StartCoroutine(WaitForSceneToLoad("Level_025"));
		yield return StartCoroutine(WaitForSimFlowControllerToInitialize());
		// DISABLE_VICTORY is raised only after the scene and flow controller are ready and stays
		// true until the level is finished.
		SetCinematicControlVariable("DISABLE_VICTORY", "true");
		
		mControllableEntities = AllCinematicControllableEntities();
		SetupCinematicControllableVisibility();
		
		yield return StartCoroutine(WaitForIntroSequenceToFinish());
		TakeSimulationSnapshot();
	
		yield return StartCoroutine(WaitForEntityToBeAtStopTile("robot_black"));
		// The settle wait follows robot_black's arrival, so the stop happens only once both
		// conditions have held.
		yield return StartCoroutine(WaitForSimulationToSettle());
		SetCinematicControlVariable("PREVENT_DRAG", "true");
		SetCinematicControlVariable("DISABLE_DIALOGS",        "true");
		StopSimulation();
		RemoveAllArrows();
		SetCinematicControlVariable("LEVEL_DISABLE_PLAY", "true");
		
		yield return StartCoroutine(ShowStewartDialog("[TEXT_025_02_XX]"));
		

		ShowRobotAtTeleporter("robot_gray_1", "teleporter_left");
		ShowRobotAtTeleporter("robot_gray_2", "teleporter_right");
		
		yield return StartCoroutine(WaitForElevatorIntroductionsToFinish());
		
		ShowEntity("arrow_left");
		ShowEntity("arrow_right");
		ShowEntity("stop_left");
		ShowEntity("stop_right");
		StartSimulation();
		yield return StartCoroutine(WaitForSimulationToSettle());
		StopSimulation();
			
		TranslateEntity("arrow_left",  0, -2);
		TranslateEntity("arrow_right", 0, -2);
		MoveEntityInstantly("stop_left",  0, -2);
		MoveEntityInstantly("stop_right", 0, -2);		
		// Unlike the first round, each of the two later rounds introduces only one robot.
		ShowRobotAtTeleporter("robot_gray_4", "teleporter_right");
		
		yield return StartCoroutine(WaitForElevatorIntroductionsToFinish());
		
		StartSimulation();
		yield return StartCoroutine(WaitForSimulationToSettle());
		StopSimulation();
		TranslateEntity("arrow_left",  0, -2);
		TranslateEntity("arrow_right", 0, -2);
		MoveEntityInstantly("stop_left",  0, -2);
		MoveEntityInstantly("stop_right", 0, -2);
		ShowRobotAtTeleporter("robot_gray_3", "teleporter_left");

		yield return StartCoroutine(WaitForElevatorIntroductionsToFinish());
		
		StartSimulation();
		yield return StartCoroutine(WaitForSimulationToSettle());
		StopSimulation();
		
		HideEntity("arrow_left");
		HideEntity("arrow_right");
		HideEntity("stop_left");
		HideEntity("stop_right");
		yield return StartCoroutine(ShowStewartDialog("[TEXT_025_03_XX]"));
      
        // Find returns null if no controllable with the ID robot_black is in the list gathered at
        // startup.
        CinematicControllable robot = mControllableEntities.Find
            ( delegate(CinematicControllable i) { return i.cinematicID.Equals("robot_black"); } );
        robot.GetComponent<Robot>().UpdateAnimationState(Robot.RobotAnimation.Lament, 1.0f);
		
		yield return StartCoroutine(ShowStewartDialog("[TEXT_025_04_XX]"));
		
		SetCinematicControlVariable("DISABLE_DIALOGS",        null);
			
		// FinishLevel is followed directly by CelebrationAnimationComplete, and the flags are
		// cleared only after both calls.
		GameObject.Find("Level").GetComponent<SimFlowController>().FinishLevel(false, true);
		
		GameObject.Find("Level").GetComponent<SimFlowController>().CelebrationAnimationComplete();
		
		SetCinematicControlVariable("DISABLE_VICTORY", null);
		SetCinematicControlVariable("LEVEL_DISABLE_PLAY", null);
		SetCinematicControlVariable("PREVENT_DRAG", null);
		Destroy(this);
		yield break;
	}
}
