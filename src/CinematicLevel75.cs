/*
 * Plays a scripted cutscene once the player solves Level_075 and then finishes the level itself.
 * Play waits for the scene, the simulation flow and the intro, then waits until robot_black and
 * robot_white stand on their stop tiles. It then freezes and stops the simulation and hides the
 * player's tiles. Pairs of guards are brought in at the teleporters, and the simulation is started
 * and stopped again to walk each pair along its cinematicMovement script. Play and Stop both clear
 * the same three cinematic control variables, and the component destroys itself after the level is
 * finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CinematicLevel75 : Cinematic
{
    /// <summary>
    /// Aborts the cinematic: it releases the three control variables Play sets, hides every bubble
    /// slot Play uses and stops the running Play coroutine.
    /// </summary>
    public void Stop()
    {
        SetCinematicControlVariable("DISABLE_VICTORY", null);
        SetCinematicControlVariable("LEVEL_DISABLE_HUD", null);
        SetCinematicControlVariable("DISABLE_CAPTURE", null);

        HideSpeechBubble1();
        HideLargeSpeechBubble(1);
        HideLargeSpeechBubble(2);
        HideLargeSpeechBubble(3);

        StopAllCoroutines();
    }

    public IEnumerator Play(int startPoint = 0)
    {
        // Entity lookups below depend on the scene and the SimFlowController, so both waits come
        // before anything else.
        yield return StartCoroutine(WaitForSceneToLoad("Level_075"));
        yield return StartCoroutine(WaitForSimFlowControllerToInitialize());

        // Stays set until the end of Play or a call to Stop; the cinematic finishes the level
        // explicitly through SimFlowController near the end.
        SetCinematicControlVariable("DISABLE_VICTORY", "true");

        mControllableEntities = AllCinematicControllableEntities();

        SetupCinematicControllableVisibility();
        yield return StartCoroutine(WaitForIntroSequenceToFinish());

        TakeSimulationSnapshot();

        // The waits run one after the other, so the script continues only once the black robot and
        // then the white robot have each reached a stop tile.
        yield return StartCoroutine(WaitForEntityToBeAtStopTile("robot_black"));
        yield return StartCoroutine(WaitForEntityToBeAtStopTile("robot_white"));

        SetCinematicControlVariable("LEVEL_DISABLE_HUD", "true");
        SetCinematicControlVariable("DISABLE_CAPTURE", "true");
        // Both player robots are frozen before the simulation is stopped, so the later
        // StartSimulation calls that walk the guards leave them where they are.
        CinematicControllableEntity("robot_black").GetComponent<Robot>().frozenForCinematic = true;
        CinematicControllableEntity("robot_white").GetComponent<Robot>().frozenForCinematic = true;

        StopSimulation();
        SetVisibilityOfAllManipulatableTiles(false);
        ToggleOffElectricity();

        // (0, 1) and (0, -1) only turn the robots; a two-second "<3" bubble in large slot 1 shows
        // between the two turns.
        CinematicControllableEntity("robot_black").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, 1.0f));
        CinematicControllableEntity("robot_white").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, 1.0f));
        ShowLargeSpeechBubble(1, CinematicControllableEntity("robot_black"), false, "<3", false);
        yield return new WaitForSeconds(2.0f);
        HideLargeSpeechBubble(1);
        CinematicControllableEntity("robot_black").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, -1.0f));
        CinematicControllableEntity("robot_white").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, -1.0f));

        ShowRobotAtTeleporter("robot_edward", "teleporter_left");
        ShowRobotAtTeleporter("robot_guard_1", "teleporter_right");
        // Each guard pair follows the same pattern: show both at the teleporters, wait for the
        // introductions, assign movement scripts, run the simulation until it settles, stop it,
        // and turn both to (0, 1).
        yield return StartCoroutine(WaitForElevatorIntroductionsToFinish());

        // Non-blocking, so the guards keep arriving while this dialog is open; the wait for it to
        // be closed comes only after all four pairs are placed.
        ShowStewartDialogNonBlocking("[TEXT_075_02_XX]");

        CinematicControllableEntity("robot_edward").GetComponent<Robot>().cinematicMovement = "luus";
        CinematicControllableEntity("robot_guard_1").GetComponent<Robot>().cinematicMovement = "ruus";
        StartSimulation();
        yield return StartCoroutine(WaitForSimulationToSettle());
        StopSimulation();
        CinematicControllableEntity("robot_edward").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, 1.0f));
        CinematicControllableEntity("robot_guard_1").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, 1.0f));

        ShowRobotAtTeleporter("robot_guard_2", "teleporter_left");
        ShowRobotAtTeleporter("robot_guard_3", "teleporter_right");
        yield return StartCoroutine(WaitForElevatorIntroductionsToFinish());

        CinematicControllableEntity("robot_guard_2").GetComponent<Robot>().cinematicMovement = "lls";
        CinematicControllableEntity("robot_guard_3").GetComponent<Robot>().cinematicMovement = "rruus";
        StartSimulation();
        yield return StartCoroutine(WaitForSimulationToSettle());
        StopSimulation();
        CinematicControllableEntity("robot_guard_2").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, 1.0f));
        CinematicControllableEntity("robot_guard_3").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, 1.0f));

        ShowRobotAtTeleporter("robot_guard_4", "teleporter_left");
        ShowRobotAtTeleporter("robot_guard_5", "teleporter_right");
        yield return StartCoroutine(WaitForElevatorIntroductionsToFinish());

        CinematicControllableEntity("robot_guard_4").GetComponent<Robot>().cinematicMovement = "ls";
        CinematicControllableEntity("robot_guard_5").GetComponent<Robot>().cinematicMovement = "rrrs";
        StartSimulation();
        yield return StartCoroutine(WaitForSimulationToSettle());
        StopSimulation();
        CinematicControllableEntity("robot_guard_4").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, 1.0f));
        CinematicControllableEntity("robot_guard_5").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, 1.0f));

        ShowRobotAtTeleporter("robot_guard_6", "teleporter_left");
        ShowRobotAtTeleporter("robot_guard_7", "teleporter_right");
        yield return StartCoroutine(WaitForElevatorIntroductionsToFinish());

        CinematicControllableEntity("robot_guard_6").GetComponent<Robot>().cinematicMovement = "urs";
        CinematicControllableEntity("robot_guard_7").GetComponent<Robot>().cinematicMovement = "rrs";
        StartSimulation();
        yield return StartCoroutine(WaitForSimulationToSettle());
        StopSimulation();
        CinematicControllableEntity("robot_guard_6").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, 1.0f));
        CinematicControllableEntity("robot_guard_7").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, 1.0f));

        yield return StartCoroutine(WaitForStewartDialogToBeClosed());

        // Quarter-second gap between each turn and bubble in the guard exchanges below.
        float standardWait = 0.25f;
        yield return new WaitForSeconds(standardWait);
        // Guards turn toward each other in pairs, one to (1, 0) and one to (-1, 0), and each pair
        // gets its own large bubble slot (1, 2, 3), so all three stay visible together.
        CinematicControllableEntity("robot_guard_2").GetComponent<Robot>().ChangeDirection(new Vector2(1.0f, 0.0f));
        yield return new WaitForSeconds(standardWait);
        CinematicControllableEntity("robot_guard_4").GetComponent<Robot>().ChangeDirection(new Vector2(-1.0f, 0.0f));
        yield return new WaitForSeconds(standardWait);
        ShowLargeSpeechBubble(1, CinematicControllableEntity("robot_guard_2"), false, "<3", false);
        yield return new WaitForSeconds(standardWait);

        CinematicControllableEntity("robot_guard_1").GetComponent<Robot>().ChangeDirection(new Vector2(1.0f, 0.0f));
        yield return new WaitForSeconds(standardWait);
        CinematicControllableEntity("robot_guard_3").GetComponent<Robot>().ChangeDirection(new Vector2(-1.0f, 0.0f));
        yield return new WaitForSeconds(standardWait);
        ShowLargeSpeechBubble(2, CinematicControllableEntity("robot_guard_1"), false, "<3", false);
        yield return new WaitForSeconds(standardWait);

        CinematicControllableEntity("robot_guard_7").GetComponent<Robot>().ChangeDirection(new Vector2(1.0f, 0.0f));
        yield return new WaitForSeconds(standardWait);
        CinematicControllableEntity("robot_guard_5").GetComponent<Robot>().ChangeDirection(new Vector2(-1.0f, 0.0f));
        yield return new WaitForSeconds(standardWait);
        ShowLargeSpeechBubble(3, CinematicControllableEntity("robot_guard_7"), false, "<3", false);
        yield return new WaitForSeconds(standardWait);

        // Blocking dialog; the three guard bubbles are hidden only after the player closes it.
        yield return StartCoroutine(ShowStewartDialog("[TEXT_075_03_XX]"));
        HideLargeSpeechBubble(1);
        HideLargeSpeechBubble(2);
        HideLargeSpeechBubble(3);

        // Only guard_6 gets a new script, so this run of the simulation moves it alone before it
        // turns to (-1, 0).
        CinematicControllableEntity("robot_guard_6").GetComponent<Robot>().cinematicMovement = "uurus";
        StartSimulation();
        yield return StartCoroutine(WaitForSimulationToSettle());
        StopSimulation();
        CinematicControllableEntity("robot_guard_6").GetComponent<Robot>().ChangeDirection(new Vector2(-1.0f, 0.0f));
        yield return new WaitForSeconds(standardWait);

        CinematicControllableEntity("robot_white").GetComponent<Robot>().ChangeDirection(new Vector2(1.0f, 0.0f));
        CinematicControllableEntity("robot_black").GetComponent<Robot>().ChangeDirection(new Vector2(1.0f, 0.0f));
        yield return new WaitForSeconds(2.0f);

        // Uses the small bubble, not a large slot; it stays up through the last dialog and is
        // hidden only after the level is finished.
        ShowSpeechBubble1(CinematicControllableEntity("robot_guard_6"), true, "<3", false);
        CinematicControllableEntity("robot_black").GetComponent<Robot>().UpdateAnimationState(Robot.RobotAnimation.Lament, 1.0f);

        yield return new WaitForSeconds(3.0f);

        yield return StartCoroutine(ShowStewartDialog("[TEXT_075_04_XX]"));

        //victory time
        GameObject.Find("Level").GetComponent<SimFlowController>().FinishLevel(false, true);
        // Called straight after FinishLevel on the same Level object, since no real victory
        // sequence ran while DISABLE_VICTORY was set.
        GameObject.Find("Level").GetComponent<SimFlowController>().CelebrationAnimationComplete();

        // Same release as in Stop; it must happen before Destroy, because nothing in this class
        // clears these variables afterwards.
        SetCinematicControlVariable("DISABLE_VICTORY", null);
        SetCinematicControlVariable("LEVEL_DISABLE_HUD", null);
        SetCinematicControlVariable("DISABLE_CAPTURE", null);

        HideSpeechBubble1();

        // Removes only this component, not its GameObject, so the cinematic cannot play again from
        // the same instance.
        Destroy(this);
        yield break;
    }


}
