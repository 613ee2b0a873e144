/*
 * Scripts the opening of Level_026. Play suppresses the intro and HUD, hides all manipulatable
 * tiles and hearts, and brings robot_black in with dialogs. It then runs one simulation with
 * maxSteps at 1 while robot_black and robot_white are frozen and robot_gray is turned to (-1, 0).
 * Afterwards it restores tiles, hearts and the HUD, snapshots the layout, and waits for
 * robot_white and then robot_black to reach stop tiles before a closing dialog. Stop resets the
 * three flags, sets maxSteps back to -1 and unfreezes both robots, each under a null check.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CinematicLevel26 : Cinematic 
{		
	public void Stop()
	{
		SetCinematicControlVariable("LEVEL_SUPPRESS_INTRO",   null);
		SetCinematicControlVariable("LEVEL_DISABLE_HUD",      null);
		SetCinematicControlVariable("DISABLE_VICTORY", null);
		// GameObject.Find returns null when no object named Level exists, for instance if Stop
		// runs before the scene has loaded, so these resets are skipped then.
		GameObject level = GameObject.Find("Level");
		if(level != null)
		{
			level.GetComponent<SimFlowController>().maxSteps = -1;
		}
		GameObject robotBlack = CinematicControllableEntity("robot_black");
		if(robotBlack != null)
		{
			robotBlack.GetComponent<Robot>().frozenForCinematic = false;
		}
		GameObject robotWhite = CinematicControllableEntity("robot_white");
		if(robotWhite != null)
		{
			robotWhite.GetComponent<Robot>().frozenForCinematic = false;
		}
		StopAllCoroutines();
	}
	
	public IEnumerator Play(int startPoint = 0)
	{
		// These are raised before the scene-load wait, so they apply from the first frame of Play.
		SetCinematicControlVariable("LEVEL_SUPPRESS_INTRO",   "true");
		SetCinematicControlVariable("LEVEL_DISABLE_HUD",      "true");
		yield return StartCoroutine(WaitForSceneToLoad("Level_026"));
		yield return StartCoroutine(WaitForSimFlowControllerToInitialize());
		SetCinematicControlVariable("DISABLE_VICTORY", "true");
		
		mControllableEntities = AllCinematicControllableEntities();
		SetupCinematicControllableVisibility();
		SetVisibilityOfAllManipulatableTiles(false);
		SetVisibilityOfAllHearts(false);
		
		yield return StartCoroutine(WaitForSceneToOpen("Level_026"));

		yield return StartCoroutine(ShowStewartDialog("[TEXT_026_01_XX]"));
		ShowRobotAtTeleporter("robot_black", "teleporter_black");
		yield return StartCoroutine(WaitForElevatorIntroductionsToFinish());
		ShowSpeechBubble1(CinematicControllableEntity("robot_black"), false, "!", false);
		yield return new WaitForSeconds(1.0f);
		HideSpeechBubble1();
		yield return StartCoroutine(ShowStewartDialog("[TEXT_026_02_XX]"));
		
		CinematicControllableEntity("robot_black").GetComponent<Robot>().frozenForCinematic = true;
		CinematicControllableEntity("robot_white").GetComponent<Robot>().frozenForCinematic = true;
		
		// maxSteps is 1 only for this run. It is set back to -1 once the run has settled and
		// stopped, the same value Stop writes.
		GameObject.Find("Level").GetComponent<SimFlowController>().maxSteps = 1;
		CinematicControllableEntity("robot_gray").GetComponent<Robot>().ChangeDirection(new Vector2(-1, 0));
		StartSimulation();
		yield return StartCoroutine(WaitForSimulationToSettle());
		StopSimulation();
		
		CinematicControllableEntity("robot_gray").GetComponent<Robot>().ChangeDirection(new Vector2(0, -1));
		
		GameObject.Find("Level").GetComponent<SimFlowController>().maxSteps = -1;
		
		// The robots are unfrozen only after maxSteps is restored; Stop repeats both steps, so an
		// early abort leaves neither frozen.
		CinematicControllableEntity("robot_black").GetComponent<Robot>().frozenForCinematic = false;
		CinematicControllableEntity("robot_white").GetComponent<Robot>().frozenForCinematic = false;
		yield return StartCoroutine(ShowStewartDialog("[TEXT_026_03_XX]"));
		
		
		SetVisibilityOfAllManipulatableTiles(true);
		SetVisibilityOfAllHearts(true);
		SetCinematicControlVariable("LEVEL_DISABLE_HUD", null);
		TakeSimulationSnapshot();
		
		yield return StartCoroutine(WaitForEntityToBeAtStopTile("robot_white"));
		
		yield return StartCoroutine(WaitForEntityToBeAtStopTile("robot_black"));
		yield return StartCoroutine(ShowStewartDialog("[TEXT_026_04_XX]"));
		
		// LEVEL_DISABLE_HUD was already set to null above, so only these two flags remain raised
		// here.
		SetCinematicControlVariable("LEVEL_SUPPRESS_INTRO",   null);
		SetCinematicControlVariable("DISABLE_VICTORY", null);
		Destroy(this);
		yield break;
	}
}
