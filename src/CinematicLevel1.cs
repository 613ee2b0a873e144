/*
 * Scripts the first level's tutorial as one coroutine. Play raises a set of cinematic control
 * flags and walks the player from the lobby into Level_T001. It then runs three scripted
 * simulation rounds that bring robots in through the teleporters, and hands control to the player
 * twice, once for robot_black and once for robot_white, gating each step on waits for a drag, the
 * simulation starting and a robot reaching a stop tile. Stop undoes Play from any point: it sets
 * all nine flags Play may raise to null, hides the second speech bubble and stops every coroutine
 * on this component, including the nested waits Play starts with StartCoroutine. When Play
 * completes it clears its flags itself, records the intro as viewed and destroys the component, so
 * both paths end with all nine flags null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CinematicLevel1 : Cinematic 
{
		
	public void Stop()
	{
		SetCinematicControlVariable("LOBBY_DISABLE_HUD",      null);
		SetCinematicControlVariable("LOBBY_DISABLE_LEVEL_SELECT",      null);
		SetCinematicControlVariable("LEVEL_DISABLE_PLAY",     null);
		SetCinematicControlVariable("LEVEL_DISABLE_MENU",     null);		
		SetCinematicControlVariable("LEVEL_SUPPRESS_INTRO",   null);
		SetCinematicControlVariable("LEVEL_DISABLE_HUD",      null);
		SetCinematicControlVariable("PREVENT_DRAG",           null);
		SetCinematicControlVariable("DISABLE_VICTORY",        null);
		SetCinematicControlVariable("DISABLE_DIALOGS",        null);
		HideSpeechBubble2();
		StopAllCoroutines();
	}
			
	/// <summary>
	/// A startPoint of 0 runs the lobby part first; any other value skips it and goes straight to
	/// clearing the lobby HUD flag and waiting for the level's flow controller.
	/// </summary>
	public IEnumerator Play(int startPoint = 0)
	{
		// These are raised before the first yield, so they are in force from the frame Play
		// starts.
		SetCinematicControlVariable("LOBBY_DISABLE_HUD",      "true");
		SetCinematicControlVariable("LOBBY_DISABLE_LEVEL_SELECT",      "true");
		SetCinematicControlVariable("LEVEL_DISABLE_PLAY",     "true");
		SetCinematicControlVariable("LEVEL_DISABLE_MENU",     "true");
		SetCinematicControlVariable("LEVEL_SUPPRESS_INTRO",   "true");
		SetCinematicControlVariable("PREVENT_DRAG",           "true");
		SetCinematicControlVariable("DISABLE_VICTORY",        "true");
		
		if(startPoint == 0)
		{
			yield return StartCoroutine(WaitForSceneToOpen("Lobby"));
			yield return StartCoroutine(ShowStewartDialog("[TEXT_000_01_XX]"));
			
			// The tutorial arrow targets whatever object GameObject.Find returns for the name
			// Level_1 in the lobby.
			GameObject lvl = GameObject.Find("Level_1");
			ShowTutorialArrow(lvl, 0, 0, true, false);
		}
		
		// The lobby HUD is released and the level HUD suppressed in the same step, before the
		// level scene has opened.
		SetCinematicControlVariable("LOBBY_DISABLE_HUD", null);
		SetCinematicControlVariable("LEVEL_DISABLE_HUD", "true");
		
		yield return StartCoroutine(WaitForSimFlowControllerToInitialize());				
		// The Find lookups further down search this list, so it is filled only after the flow
		// controller is ready.
		mControllableEntities = AllCinematicControllableEntities();
		SetupCinematicControllableVisibility();
		
		yield return StartCoroutine(WaitForSceneToOpen("Level_T001"));
		EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("progress_entered_level");
		SetCinematicControlVariable("DISABLE_DIALOGS",        "true");
		// Level select in the lobby is released only once the tutorial level is open.
		SetCinematicControlVariable("LOBBY_DISABLE_LEVEL_SELECT",      null);	
		
		yield return StartCoroutine(ShowStewartDialog("[TEXT_001_01_XX]"));
		
		// This is the first of three scripted rounds. Robots come in, the tiles are shown, and the
		// simulation runs until it settles and is stopped. All four tiles then shift by the same
		// (0, -2) arguments before the next pair of robots arrives.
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
		ShowRobotAtTeleporter("robot_black", "teleporter_left");
		ShowRobotAtTeleporter("robot_gray_4", "teleporter_right");
		
		yield return StartCoroutine(WaitForElevatorIntroductionsToFinish());
		
		StartSimulation();
		yield return StartCoroutine(WaitForSimulationToSettle());
		StopSimulation();
		TranslateEntity("arrow_left",  0, -2);
		TranslateEntity("arrow_right", 0, -2);
		MoveEntityInstantly("stop_left",  0, -2);
		MoveEntityInstantly("stop_right", 0, -2);
		ShowRobotAtTeleporter("robot_white", "teleporter_left");
		ShowRobotAtTeleporter("robot_gray_3", "teleporter_right");
		
		yield return StartCoroutine(WaitForElevatorIntroductionsToFinish());
		
		// The third run is not stopped here; it keeps going through the dialogs and is snapshotted
		// and stopped only after the player's tiles are laid out below.
		StartSimulation();
		yield return StartCoroutine(WaitForSimulationToSettle());
		
		HideEntity("arrow_left");
		HideEntity("arrow_right");
		HideEntity("stop_left");
		HideEntity("stop_right");
		
		ShowSpeechBubble1(CinematicControllableEntity("robot_black"), false, "<>=", false);
		yield return StartCoroutine(ShowStewartDialog("[TEXT_001_02_XX]"));
		yield return StartCoroutine(ShowCustomizeRobotDialog(1));
		
		ShowSpeechBubble1(CinematicControllableEntity("robot_black"), false, "!", false);
		yield return StartCoroutine(ShowStewartDialog("[TEXT_001_03_XX]"));
		
		SetCinematicControlVariable("LEVEL_DISABLE_HUD",      null);
		HideSpeechBubble1();
		
		// List.Find returns the first controllable whose cinematicID equals robot_black, or null,
		// so that ID must be in the list gathered earlier.
		mControllableEntities.Find ( delegate (CinematicControllable i) { return i.cinematicID.Equals("robot_black"); } ).GetComponent<Robot>().ChangeDirection(new Vector2(-1f, 0f));

		ShowEntity("arrow_up");
		MoveEntityInstantly("arrow_left", 0, 3);
		ShowEntity("arrow_left");
		MoveEntityInstantly("stop_left", 1, 5);
		ShowEntity("stop_left");
		
		// The snapshot is taken with the new tile layout and robot_black's new heading in place,
		// and only then is the simulation stopped.
		TakeSimulationSnapshot();
		StopSimulation();
		
		// Both robots' hasBumped flags are set to false after the stop, so the player's run starts
		// with them cleared.
		CinematicControllableEntity("robot_black").GetComponent<Robot>().hasBumped = false;
		CinematicControllableEntity("robot_white").GetComponent<Robot>().hasBumped = false;
		
		SetCinematicControlVariable("PREVENT_DRAG", null);
		
		// The arrow sits 1.05 + 0.4 = 1.45 units above arrow_left, with no horizontal offset.
		ShowTutorialArrow(CinematicControllableEntity("arrow_left"), 0f, 1.05f + 0.4f, false, false);
		
		//Wait until player drags tile over
		yield return StartCoroutine(WaitForEntityToBeMoved("arrow_left", 0, 2));
		HideTutorialArrow();
		
		//Activate play button
		SetCinematicControlVariable("LEVEL_DISABLE_PLAY", null);
		
		//Point to play button
		GameObject playButton = GameObject.Find("LevelUI").GetComponent<LevelMenu>().playButton;
		UISprite playButtonSprite = playButton.GetComponent<UISprite>();
		// The arrow is lifted by a quarter of the sprite's height scaled to world units. For
		// example, a height of 100 at a lossyScale.y of 0.002 gives 100 / 4 × 0.002 = 0.05 units
		// above the button's position.
		ShowTutorialArrow(playButton.transform.position + new Vector3(0, playButtonSprite.height / 4.0f * playButton.transform.lossyScale.y), 0f, 0f, true);
		
		yield return StartCoroutine(WaitForSimulationToStart());
		HideTutorialArrow();
		
		// The simulation the player started runs until robot_black reaches a stop tile. The robot
		// is then turned to (0, 1), and the layout is snapshotted before stopping.
		yield return StartCoroutine(WaitForEntityToBeAtStopTile("robot_black"));
		
		CinematicControllableEntity("robot_black").GetComponent<Robot>().ChangeDirection(new Vector2(0, 1));
		TakeSimulationSnapshot();
		StopSimulation();
		
		HideEntity("arrow_left");
		HideEntity("arrow_up");
	
		// Play is locked again for the dialog stretch and released before robot_white's run. This
		// time no tutorial arrow points at the button.
		SetCinematicControlVariable("LEVEL_DISABLE_PLAY", "true");
		
		ShowSpeechBubble1(CinematicControllableEntity("robot_white"), true, "123456789", false);
		
		SetCinematicControlVariable("LEVEL_DISABLE_HUD",      "true");
		yield return StartCoroutine(ShowStewartDialog("[TEXT_001_04_XX]"));
		yield return StartCoroutine(ShowCustomizeRobotDialog(2));
		ShowSpeechBubble1(CinematicControllableEntity("robot_white"), true, "!", false);
		yield return StartCoroutine(ShowStewartDialog("[TEXT_001_05_XX]"));
		
		SetCinematicControlVariable("LEVEL_DISABLE_HUD",      null);
		
		MoveEntityInstantly("arrow_right", 0, 1);
		MoveEntityInstantly("arrow_up", 5, -2);
		MoveEntityInstantly("stop_right", -1, 5);
		ShowEntity("arrow_right");
		ShowEntity("arrow_up");
		ShowEntity("stop_right");
		
		HideSpeechBubble1();
		
		mControllableEntities.Find ( delegate (CinematicControllable i) { return i.cinematicID.Equals("robot_white"); } ).GetComponent<Robot>().ChangeDirection(new Vector2(1f, 0f));
		
		TakeSimulationSnapshot();
		
		SetCinematicControlVariable("LEVEL_DISABLE_PLAY", null);
		
		yield return StartCoroutine(WaitForSimulationToStart());
		
		yield return StartCoroutine(WaitForEntityToBeAtStopTile("robot_white"));
		
		SetCinematicControlVariable("LEVEL_DISABLE_HUD", "true");
		
		CinematicControllableEntity("robot_black").GetComponent<Robot>().ChangeDirection(new Vector2(1, 0));
				
		ShowSpeechBubble1(CinematicControllableEntity("robot_black"), false, "<>=", true);
		
		yield return StartCoroutine(ShowStewartDialog("[TEXT_001_06_XX]"));
		
		yield return new WaitForSeconds(1f);
		
		HideSpeechBubble1();
		
		ShowSpeechBubble2(CinematicControllableEntity("robot_black"), false, "<3", false);
        // FindChild searches only the direct children of the bubble's transform, so Sunburst must
        // sit directly under it.
        GameObject.Find("LevelUI").GetComponent<LevelMenu>().tutorialSpeechBubble2.transform.FindChild("Sunburst").gameObject.SetActive(true);
		
		yield return StartCoroutine(ShowStewartDialog("[TEXT_001_07_XX]"));
		
		// This is reached only when Play runs to the end; calling Stop earlier leaves the intro
		// for level 1 unrecorded.
		EMGame.mainGame.GetComponent<GameData>().playerProgression.RegisterIntroViewedForLevel(1,1);
		
		SetCinematicControlVariable("DISABLE_VICTORY", null);
		SetCinematicControlVariable("LEVEL_SUPPRESS_INTRO",   null);
		SetCinematicControlVariable("LEVEL_DISABLE_MENU",     null);
		SetCinematicControlVariable("DISABLE_DIALOGS",        null);
		SetCinematicControlVariable("LEVEL_DISABLE_HUD",      null);
		
		// Destroy(this) removes this component only, not its GameObject. All flags have already
		// been set to null above.
		Destroy(this);
		yield break;
	}
}
