using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Scripted scene for Level_075: the player's robots reach their stop tiles, guards arrive in pairs
/// through the teleporters, and the level is then finished by script instead of by the normal
/// victory check.
/// </summary>
public class CinematicLevel75 : Cinematic
{
    public CinematicLevel75()
    {
    }

    /// <summary>
    /// Undoes every control variable and bubble that Play may have set, so the level is usable
    /// again if the scene is cut short at any step.
    /// </summary>
    public void Stop()
    {
        SetCinematicControlVariable("DISABLE_VICTORY", null);
        SetCinematicControlVariable("LEVEL_DISABLE_HUD", null);
        SetCinematicControlVariable("DISABLE_CAPTURE", null);

        Cinematic.HideSpeechBubble1();
        Cinematic.HideLargeSpeechBubble(1);
        Cinematic.HideLargeSpeechBubble(2);
        Cinematic.HideLargeSpeechBubble(3);

        // Stops Play and any wait coroutines it started; steps after the current yield never run.
        base.StopAllCoroutines();
    }

    /// <summary>
    /// startPoint is not read; the scene always plays from the beginning.
    /// </summary>
    public IEnumerator Play(int startPoint = 0)
    {
        yield return base.StartCoroutine(WaitForSceneToLoad("Level_075"));
        yield return base.StartCoroutine(WaitForSimFlowControllerToInitialize());

        // Set before the robots can move, so reaching the goal during normal play does not trigger
        // victory ahead of the scripted finish.
        SetCinematicControlVariable("DISABLE_VICTORY", "true");

        // Must run before SetupCinematicControllableVisibility and every
        // CinematicControllableEntity lookup below, which depend on this list.
        mControllableEntities = AllCinematicControllableEntities();

        SetupCinematicControllableVisibility();
        yield return base.StartCoroutine(WaitForIntroSequenceToFinish());

        // Snapshot is taken after the intro and before the player's robots move, while the level
        // is still in its starting state.
        TakeSimulationSnapshot();

        // Black is waited for first, then white; the scene continues only when both have reached
        // their stop tiles, in either order of arrival.
        yield return base.StartCoroutine(WaitForEntityToBeAtStopTile("robot_black"));
        yield return base.StartCoroutine(WaitForEntityToBeAtStopTile("robot_white"));

        // HUD and capture are switched off only after both robots have stopped, so the player
        // keeps control until the scene takes over.
        SetCinematicControlVariable("LEVEL_DISABLE_HUD", "true");
        SetCinematicControlVariable("DISABLE_CAPTURE", "true");
        CinematicControllableEntity("robot_black").GetComponent<Robot>().frozenForCinematic = true;
        CinematicControllableEntity("robot_white").GetComponent<Robot>().frozenForCinematic = true;

        // The simulation is halted before tiles and electricity are hidden; later StartSimulation
        // calls move only robots that have a cinematicMovement script.
        StopSimulation();
        SetVisibilityOfAllManipulatableTiles(false);
        ToggleOffElectricity();

        CinematicControllableEntity("robot_black").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, 1.0f));
        CinematicControllableEntity("robot_white").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, 1.0f));
        Cinematic.ShowLargeSpeechBubble(1, CinematicControllableEntity("robot_black").gameObject, false, "<3", false);
        yield return new WaitForSeconds(2.0f);
        Cinematic.HideLargeSpeechBubble(1);
        CinematicControllableEntity("robot_black").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, -1.0f));
        CinematicControllableEntity("robot_white").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, -1.0f));

        ShowRobotAtTeleporter("robot_edward", "teleporter_left");
        ShowRobotAtTeleporter("robot_guard_1", "teleporter_right");
        // Each pair of arrivals must finish before its movement string is assigned, or the robots
        // would start moving from inside the teleporter.
        yield return base.StartCoroutine(WaitForElevatorIntroductionsToFinish());

        // Non-blocking, so the dialog stays open while the guard pairs walk in;
        // WaitForStewartDialogToBeClosed below waits for it.
        ShowStewartDialogNonBlocking("[TEXT_075_02_XX]");

        // Movement strings are read by Robot; each letter appears to stand for one step, and "s"
        // always comes last.
        CinematicControllableEntity("robot_edward").GetComponent<Robot>().cinematicMovement = "luus";
        CinematicControllableEntity("robot_guard_1").GetComponent<Robot>().cinematicMovement = "ruus";
        StartSimulation();
        // Every walk is followed by StopSimulation once it settles, so the next pair can enter
        // without the earlier robots moving again.
        yield return base.StartCoroutine(WaitForSimulationToSettle());
        StopSimulation();
        CinematicControllableEntity("robot_edward").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, 1.0f));
        CinematicControllableEntity("robot_guard_1").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, 1.0f));

        ShowRobotAtTeleporter("robot_guard_2", "teleporter_left");
        ShowRobotAtTeleporter("robot_guard_3", "teleporter_right");
        yield return base.StartCoroutine(WaitForElevatorIntroductionsToFinish());

        CinematicControllableEntity("robot_guard_2").GetComponent<Robot>().cinematicMovement = "lls";
        CinematicControllableEntity("robot_guard_3").GetComponent<Robot>().cinematicMovement = "rruus";
        StartSimulation();
        yield return base.StartCoroutine(WaitForSimulationToSettle());
        StopSimulation();
        CinematicControllableEntity("robot_guard_2").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, 1.0f));
        CinematicControllableEntity("robot_guard_3").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, 1.0f));

        ShowRobotAtTeleporter("robot_guard_4", "teleporter_left");
        ShowRobotAtTeleporter("robot_guard_5", "teleporter_right");
        yield return base.StartCoroutine(WaitForElevatorIntroductionsToFinish());

        CinematicControllableEntity("robot_guard_4").GetComponent<Robot>().cinematicMovement = "ls";
        CinematicControllableEntity("robot_guard_5").GetComponent<Robot>().cinematicMovement = "rrrs";
        StartSimulation();
        yield return base.StartCoroutine(WaitForSimulationToSettle());
        StopSimulation();
        CinematicControllableEntity("robot_guard_4").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, 1.0f));
        CinematicControllableEntity("robot_guard_5").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, 1.0f));

        ShowRobotAtTeleporter("robot_guard_6", "teleporter_left");
        ShowRobotAtTeleporter("robot_guard_7", "teleporter_right");
        yield return base.StartCoroutine(WaitForElevatorIntroductionsToFinish());

        CinematicControllableEntity("robot_guard_6").GetComponent<Robot>().cinematicMovement = "urs";
        CinematicControllableEntity("robot_guard_7").GetComponent<Robot>().cinematicMovement = "rrs";
        StartSimulation();
        yield return base.StartCoroutine(WaitForSimulationToSettle());
        StopSimulation();
        CinematicControllableEntity("robot_guard_6").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, 1.0f));
        CinematicControllableEntity("robot_guard_7").GetComponent<Robot>().ChangeDirection(new Vector2(0.0f, 1.0f));

        yield return base.StartCoroutine(WaitForStewartDialogToBeClosed());

        // Each turn or bubble is spaced by this delay; with 12 waits of 0.25 s the exchange below
        // lasts about 3 s.
        float standardWait = 0.25f;
        yield return new WaitForSeconds(standardWait);
        CinematicControllableEntity("robot_guard_2").GetComponent<Robot>().ChangeDirection(new Vector2(1.0f, 0.0f));
        yield return new WaitForSeconds(standardWait);
        CinematicControllableEntity("robot_guard_4").GetComponent<Robot>().ChangeDirection(new Vector2(-1.0f, 0.0f));
        yield return new WaitForSeconds(standardWait);
        // Bubble slots 1 to 3 are each used once here and all cleared together once dialog 03 is
        // closed.
        Cinematic.ShowLargeSpeechBubble(1, CinematicControllableEntity("robot_guard_2").gameObject, false, "<3", false);
        yield return new WaitForSeconds(standardWait);

        CinematicControllableEntity("robot_guard_1").GetComponent<Robot>().ChangeDirection(new Vector2(1.0f, 0.0f));
        yield return new WaitForSeconds(standardWait);
        CinematicControllableEntity("robot_guard_3").GetComponent<Robot>().ChangeDirection(new Vector2(-1.0f, 0.0f));
        yield return new WaitForSeconds(standardWait);
        Cinematic.ShowLargeSpeechBubble(2, CinematicControllableEntity("robot_guard_1").gameObject, false, "<3", false);
        yield return new WaitForSeconds(standardWait);

        CinematicControllableEntity("robot_guard_7").GetComponent<Robot>().ChangeDirection(new Vector2(1.0f, 0.0f));
        yield return new WaitForSeconds(standardWait);
        CinematicControllableEntity("robot_guard_5").GetComponent<Robot>().ChangeDirection(new Vector2(-1.0f, 0.0f));
        yield return new WaitForSeconds(standardWait);
        Cinematic.ShowLargeSpeechBubble(3, CinematicControllableEntity("robot_guard_7").gameObject, false, "<3", false);
        yield return new WaitForSeconds(standardWait);

        yield return base.StartCoroutine(ShowStewartDialog("[TEXT_075_03_XX]"));
        Cinematic.HideLargeSpeechBubble(1);
        Cinematic.HideLargeSpeechBubble(2);
        Cinematic.HideLargeSpeechBubble(3);

        CinematicControllableEntity("robot_guard_6").GetComponent<Robot>().cinematicMovement = "uurus";
        StartSimulation();
        yield return base.StartCoroutine(WaitForSimulationToSettle());
        StopSimulation();
        // Turned to face left toward the player's robots after walking up to them.
        CinematicControllableEntity("robot_guard_6").GetComponent<Robot>().ChangeDirection(new Vector2(-1.0f, 0.0f));
        yield return new WaitForSeconds(standardWait);

        CinematicControllableEntity("robot_white").GetComponent<Robot>().ChangeDirection(new Vector2(1.0f, 0.0f));
        CinematicControllableEntity("robot_black").GetComponent<Robot>().ChangeDirection(new Vector2(1.0f, 0.0f));
        yield return new WaitForSeconds(2.0f);

        Cinematic.ShowSpeechBubble1(CinematicControllableEntity("robot_guard_6").gameObject, true, "<3", false);
        CinematicControllableEntity("robot_black").GetComponent<Robot>().UpdateAnimationState(Robot.RobotAnimation.Lament, 1.0f);

        yield return new WaitForSeconds(3.0f);

        yield return base.StartCoroutine(ShowStewartDialog("[TEXT_075_04_XX]"));

        //victory time
        GameObject.Find("Level").GetComponent<SimFlowController>().FinishLevel(false, true);
        GameObject.Find("Level").GetComponent<SimFlowController>().CelebrationAnimationComplete();

        // Cleared only after FinishLevel, so normal victory cannot fire a second time while the
        // level is being finished.
        SetCinematicControlVariable("DISABLE_VICTORY", null);
        SetCinematicControlVariable("LEVEL_DISABLE_HUD", null);
        SetCinematicControlVariable("DISABLE_CAPTURE", null);

        Cinematic.HideSpeechBubble1();

        // Destroys only this component; the level objects remain.
        Destroy(this);
        yield break;
    }


}
