using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Cinematic : MonoBehaviour
{
	public List<CinematicControllable> AllCinematicControllableEntities()
	{
		return default(List<CinematicControllable>);
	}

	public GameObject CinematicControllableEntity(string cinematicID)
	{
		return default(GameObject);
	}

	public void HideEntity(string cinematicID)
	{
	}

	public static void HideLargeSpeechBubble(int slot)
	{
	}

	public void HideRobotAtTeleporter(string robotID, string teleporterID)
	{
	}

	public static void HideSpeechBubble1()
	{
	}

	public static void HideSpeechBubble2()
	{
	}

	public void HideTutorialArrow()
	{
	}

	public bool IsStewartDialogOpen()
	{
		return default(bool);
	}

	public List<CinematicControllable> mControllableEntities;

	public void MoveEntityInstantly(string cinematicID, int dx, int dy)
	{
	}

	public void RemoveAllArrows()
	{
	}

	public void SetCinematicControlVariable(string name, string value)
	{
	}

	public void SetupCinematicControllableVisibility()
	{
	}

	public void SetVisibilityOfAllHearts(bool visible)
	{
	}

	public void SetVisibilityOfAllManipulatableTiles(bool visible)
	{
	}

	public IEnumerator ShowCustomizeRobotDialog(int robotNumber)
	{
		yield break;
	}

	public void ShowEntity(string cinematicID)
	{
	}

	public static void ShowLargeSpeechBubble(int slot, GameObject target, bool flag1, string text, bool flag2)
	{
	}

	public void ShowRobotAtTeleporter(string robotID, string teleporterID)
	{
	}

	public static void ShowSpeechBubble1(GameObject target, bool flag1, string text, bool flag2)
	{
	}

	public static void ShowSpeechBubble2(GameObject target, bool flag1, string text, bool flag2)
	{
	}

	public IEnumerator ShowStewartDialog(string textKey)
	{
		yield break;
	}

	public void ShowStewartDialogNonBlocking(string textKey)
	{
	}

	public void ShowTutorialArrow(GameObject target, float offsetX, float offsetY, bool flag1, bool flag2)
	{
	}

	public void ShowTutorialArrow(Vector3 position, float offsetX, float offsetY, bool flag1)
	{
	}

	public void StartSimulation()
	{
	}

	public void StopSimulation()
	{
	}

	public void TakeSimulationSnapshot()
	{
	}

	public void ToggleOffElectricity()
	{
	}

	public void TranslateEntity(string cinematicID, int dx, int dy)
	{
	}

	public IEnumerator WaitForElevatorIntroductionsToFinish()
	{
		yield break;
	}

	public IEnumerator WaitForEntityToBeAtCinematicTile(string cinematicID, string tileCinematicID)
	{
		yield break;
	}

	public IEnumerator WaitForEntityToBeAtStopTile(string cinematicID)
	{
		yield break;
	}

	public IEnumerator WaitForEntityToBeMoved(string cinematicID, int dx, int dy)
	{
		yield break;
	}

	public IEnumerator WaitForIntroSequenceToFinish()
	{
		yield break;
	}

	public IEnumerator WaitForSceneToLoad(string sceneName)
	{
		yield break;
	}

	public IEnumerator WaitForSceneToOpen(string sceneName)
	{
		yield break;
	}

	public IEnumerator WaitForSimFlowControllerToInitialize()
	{
		yield break;
	}

	public IEnumerator WaitForSimulationToSettle()
	{
		yield break;
	}

	public IEnumerator WaitForSimulationToStart()
	{
		yield break;
	}

	public IEnumerator WaitForStewartDialogToBeClosed()
	{
		yield break;
	}

}
