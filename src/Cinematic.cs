using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the scripted scenes. CinematicManager adds a subclass to the main game object and starts
/// its Play by name, so the script lives on across scene loads; Stop is sent by name too. The
/// members here address the level's entities by cinematic ID, wait on scenes, the simulation and
/// the player, and show Stewart's dialogs, the speech bubbles and the tutorial arrow.
/// </summary>
public class Cinematic : MonoBehaviour
{
	protected List<CinematicControllable> mControllableEntities;

	private EMModalDialog mStewartDialog;

	static SimFlowController Sim()
	{
		return GameObject.Find("Level").GetComponent<SimFlowController>();
	}

	// MARK: - Entities

	public List<CinematicControllable> AllCinematicControllableEntities()
	{
		return SimFlowController.RecursiveComponentsInChildrenIncludingInactive<CinematicControllable>(Sim().transform);
	}

	/// <summary>
	/// Null when the entity is not in the list, or is gone with its level.
	/// </summary>
	public GameObject CinematicControllableEntity(string cinematicID)
	{
		if (mControllableEntities == null)
		{
			return null;
		}
		CinematicControllable entity = mControllableEntities.Find(delegate(CinematicControllable i) { return i.cinematicID.Equals(cinematicID); });
		return entity != null ? entity.gameObject : null;
	}

	public void SetupCinematicControllableVisibility()
	{
		foreach (CinematicControllable entity in mControllableEntities)
		{
			entity.gameObject.SetActive(!entity.startsAsInactive);
		}
	}

	public void ShowEntity(string cinematicID)
	{
		CinematicControllableEntity(cinematicID).SetActive(true);
	}

	public void HideEntity(string cinematicID)
	{
		CinematicControllableEntity(cinematicID).SetActive(false);
	}

	public void MoveEntityInstantly(string cinematicID, int dx, int dy)
	{
		CinematicControllableEntity(cinematicID).transform.position += new Vector3(dx, dy, 0) * TileData.tileSize;
	}

	// The entity slides over half a second.
	public void TranslateEntity(string cinematicID, int dx, int dy)
	{
		GameObject entity = CinematicControllableEntity(cinematicID);
		TweenPosition.Begin(entity, 0.5f, entity.transform.localPosition + new Vector3(dx, dy, 0) * TileData.tileSize);
	}

	public void ShowRobotAtTeleporter(string robotID, string teleporterID)
	{
		GameObject robot = CinematicControllableEntity(robotID);
		GameObject teleporter = CinematicControllableEntity(teleporterID);
		robot.transform.position = new Vector3(teleporter.transform.position.x, teleporter.transform.position.y, robot.transform.position.z);
		robot.GetComponent<Robot>().ClearTileCache();
		Sim().AnimateElevatorIntroduction(teleporter, robot);
	}

	public void HideRobotAtTeleporter(string robotID, string teleporterID)
	{
		Sim().AnimateElevatorLeaving(CinematicControllableEntity(teleporterID), CinematicControllableEntity(robotID));
	}

	// The level's own tiles; those under cinematic control are shown and hidden by ID.
	public void SetVisibilityOfAllManipulatableTiles(bool visible)
	{
		foreach (Transform tile in Sim().transform.FindChild("ManipulatableTiles"))
		{
			if (tile.GetComponent<CinematicControllable>() == null)
			{
				tile.gameObject.SetActive(visible);
			}
		}
	}

	public void SetVisibilityOfAllHearts(bool visible)
	{
		foreach (Transform entity in Sim().transform.FindChild("Entities"))
		{
			if (entity.name.Contains("heart"))
			{
				entity.gameObject.SetActive(visible);
			}
		}
	}

	// The arrows the player can move are taken off the board.
	public void RemoveAllArrows()
	{
		foreach (DraggableTile tile in SimFlowController.RecursiveComponentsInChildrenIncludingInactive<DraggableTile>(Sim().transform))
		{
			if (tile.name.Contains("arrow"))
			{
				tile.gameObject.SetActive(false);
			}
		}
	}

	public void ToggleOffElectricity()
	{
		foreach (ElectricTile tile in SimFlowController.RecursiveComponentsInChildrenIncludingInactive<ElectricTile>(Sim().transform))
		{
			if (tile.name.EndsWith("on"))
			{
				tile.Toggle(true);
			}
		}
	}

	// MARK: - The simulation

	public void StartSimulation()
	{
		Sim().StartSim();
	}

	// The robots stop where they are; the play button shows play again.
	public void StopSimulation()
	{
		Sim().StopSim(false);
		GameObject.Find("LevelUI").GetComponent<LevelMenu>().Reset();
	}

	public void TakeSimulationSnapshot()
	{
		Sim().TakeSnapshot();
	}

	public void SetCinematicControlVariable(string name, string value)
	{
		EMGame.mainGame.GetComponent<CinematicManager>().SetCinematicControlVariable(name, value);
	}

	// MARK: - Waits

	public IEnumerator WaitForSceneToLoad(string sceneName)
	{
		while (Application.loadedLevelName != sceneName)
		{
			yield return null;
		}
	}

	// Loaded, and the transition into it faded out.
	public IEnumerator WaitForSceneToOpen(string sceneName)
	{
		while (Application.loadedLevelName != sceneName || EMGame.mainGame.GetComponent<EMSceneTransitioner>().IsTransitioning())
		{
			yield return null;
		}
	}

	public IEnumerator WaitForSimFlowControllerToInitialize()
	{
		while (GameObject.Find("Level") == null)
		{
			yield return null;
		}
	}

	public IEnumerator WaitForIntroSequenceToFinish()
	{
		while (Sim().isLevelIntroSequencePlaying)
		{
			yield return null;
		}
	}

	public IEnumerator WaitForElevatorIntroductionsToFinish()
	{
		while (Sim().areAnyElevatorIntroductionsPlaying)
		{
			yield return null;
		}
	}

	public IEnumerator WaitForSimulationToStart()
	{
		while (!Sim().started)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Nothing busy two frames running: a robot that ends a move after the flow controller's step
	/// may start its next one in the following frame.
	/// </summary>
	public IEnumerator WaitForSimulationToSettle()
	{
		int idleFrames = 0;
		while (idleFrames < 2)
		{
			yield return null;
			idleFrames = Sim().IsAnyEntityBusy() ? 0 : idleFrames + 1;
		}
	}

	public IEnumerator WaitForEntityToBeAtStopTile(string cinematicID)
	{
		Robot robot = CinematicControllableEntity(cinematicID).GetComponent<Robot>();
		Transform tile = Robot.TileAtPosition(robot.transform.position);
		while (robot.isMoving || tile == null || !tile.name.Contains("stop"))
		{
			yield return null;
			tile = Robot.TileAtPosition(robot.transform.position);
		}
	}

	public IEnumerator WaitForEntityToBeAtCinematicTile(string cinematicID, string tileCinematicID)
	{
		Transform entity = CinematicControllableEntity(cinematicID).transform;
		Transform tile = CinematicControllableEntity(tileCinematicID).transform;
		while (EMMath.Distance2D(entity.position, tile.position) > 1f)
		{
			yield return null;
		}
	}

	// Waits for the player to put the entity dx, dy tiles from where it is now.
	public IEnumerator WaitForEntityToBeMoved(string cinematicID, int dx, int dy)
	{
		Transform entity = CinematicControllableEntity(cinematicID).transform;
		Vector3 target = entity.position + new Vector3(dx, dy, 0) * TileData.tileSize;
		while (EMMath.Distance2D(entity.position, target) > 1f)
		{
			yield return null;
		}
	}

	// MARK: - Stewart and the robots' names

	/// <summary>
	/// A dialog of Stewart's with the story text of the key, robots' names and pronouns filled in; it
	/// shows during cinematics.
	/// </summary>
	public static EMModalDialog CreateStewartDialog(string textKey)
	{
		EMModalDialog dialog = EMGame.mainGame.GetComponent<EMDialogCreator>().CreateDialog("StewartDialog", textKey);
		dialog.textLabel.text = RobotTextScrubber.ScrubText(dialog.text);
		dialog.canShowDuringCinematic = true;
		return dialog;
	}

	// Shown at once, outside the dialog queue, so the level and game time go on under it.
	public void ShowStewartDialogNonBlocking(string textKey)
	{
		mStewartDialog = CreateStewartDialog(textKey);
		mStewartDialog.transform.parent = UIRoot.list[0].transform;
		mStewartDialog.gameObject.SetActive(true);
		NGUITools.BringForward(mStewartDialog.gameObject);
	}

	public IEnumerator ShowStewartDialog(string textKey)
	{
		mStewartDialog = CreateStewartDialog(textKey);
		EMDialogQueue.mainQueue.ShowDialog(mStewartDialog);
		return WaitForStewartDialogToBeClosed();
	}

	// Open until the player closes it, including while it waits in the queue.
	public bool IsStewartDialogOpen()
	{
		return mStewartDialog != null;
	}

	public IEnumerator WaitForStewartDialogToBeClosed()
	{
		while (IsStewartDialogOpen())
		{
			yield return null;
		}
	}

	// The robot customization menu for the one robot, until its OK closes it.
	public IEnumerator ShowCustomizeRobotDialog(int robotNumber)
	{
		GameObject menu = EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("CustomizeRobotsMenu", 130f);
		menu.transform.FindChild("Robot" + (3 - robotNumber)).gameObject.SetActive(false);
		while (menu != null)
		{
			yield return null;
		}
	}

	// MARK: - Bubbles and the arrow, on the level's HUD (the arrow also in the Lobby)

	static GameObject LevelUIChild(string name)
	{
		GameObject levelUI = GameObject.Find("LevelUI");
		return levelUI != null ? levelUI.transform.FindChild(name).gameObject : null;
	}

	// The bubble sits a tile above the robot; flipped mirrors it.
	static void ShowBubble(string name, GameObject target, bool juggle, string symbols, bool flipped)
	{
		GameObject bubble = LevelUIChild(name);
		bubble.transform.position = target.transform.position + new Vector3(0f, TileData.tileSize, 0f);
		bubble.transform.FindChild("Sprite").localScale = new Vector3(flipped ? -1f : 1f, 1f, 1f);
		TutorialSpeechBubble speechBubble = bubble.GetComponent<TutorialSpeechBubble>();
		speechBubble.juggle = juggle;
		speechBubble.symbols = symbols;
		bubble.SetActive(true);
	}

	static void HideBubble(string name)
	{
		GameObject bubble = LevelUIChild(name);
		if (bubble != null)
		{
			bubble.SetActive(false);
		}
	}

	public static void ShowSpeechBubble1(GameObject target, bool juggle, string symbols, bool flipped)
	{
		ShowBubble("TutorialSpeechBubble1", target, juggle, symbols, flipped);
	}

	public static void HideSpeechBubble1()
	{
		HideBubble("TutorialSpeechBubble1");
	}

	public static void ShowSpeechBubble2(GameObject target, bool juggle, string symbols, bool flipped)
	{
		ShowBubble("TutorialSpeechBubble2", target, juggle, symbols, flipped);
	}

	public static void HideSpeechBubble2()
	{
		HideBubble("TutorialSpeechBubble2");
	}

	public static void ShowLargeSpeechBubble(int slot, GameObject target, bool juggle, string symbols, bool flipped)
	{
		ShowBubble("LargeSpeechBubble" + slot, target, juggle, symbols, flipped);
	}

	public static void HideLargeSpeechBubble(int slot)
	{
		HideBubble("LargeSpeechBubble" + slot);
	}

	static GameObject TutorialArrow()
	{
		GameObject ui = GameObject.Find("LevelUI");
		if (ui == null)
		{
			ui = GameObject.Find("UI Root");
		}
		return ui.transform.FindChild("TutorialArrow").gameObject;
	}

	public void ShowTutorialArrow(GameObject target, float offsetX, float offsetY, bool onHUD, bool flipped)
	{
		ShowTutorialArrow(target.transform.position, offsetX, offsetY, onHUD);
	}

	// The arrow is put at the point, moved by the offset.
	public void ShowTutorialArrow(Vector3 position, float offsetX, float offsetY, bool onHUD)
	{
		GameObject arrow = TutorialArrow();
		arrow.transform.position = position + new Vector3(offsetX, offsetY, 0f);
		arrow.SetActive(true);
	}

	public void HideTutorialArrow()
	{
		TutorialArrow().SetActive(false);
	}
}
