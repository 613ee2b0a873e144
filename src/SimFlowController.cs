/*
 * Drives one puzzle level: Awake builds the border scenery, recolours tiles for chapters 1 and 4,
 * adds goal elevators on the red stop tiles, records starting snapshots and stages the intro in
 * which the key robots rise out of elevators. Update pauses time while a menu, dialog, hint or
 * scene transition is up. Otherwise, once the player has started the run, it advances the
 * simulation one step at a time, each step gated on no robot or battery being busy: captures,
 * falls, battery placement, blocking actions, then repeated standard actions. Victory leads
 * through FinishLevel to progression, achievement and analytics updates and a chain of tween
 * callbacks ending in the level-complete menu. StopSim(true) restores the snapshots and clears
 * every per-run flag.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class SimFlowController : MonoBehaviour {
	
	/// <summary>
	/// Robots whose arrival on stop tiles decides victory: at most two, taken by name in Awake.
	/// Index 0 must exist, because Update, started and the sound code all read
	/// mKeyRobots[0].started.
	/// </summary>
	List<Robot> mKeyRobots;
	/// <summary>
	/// Every ROBOT_ child of the Entities object, key robots included; filled once in Awake and
	/// walked in scene order each step.
	/// </summary>
	List<Robot> mAllRobots;
	/// <summary>
	/// Children of Entities whose names end in "battery"; each is expected to carry both a Pushable
	/// and a Fallable component.
	/// </summary>
	List<GameObject> mBatteries;
	/// <summary>
	/// Step budget: -1 means unlimited, 0 halts stepping, and a positive value is counted down once
	/// per idle frame in Update; StopSim(true) puts it back to -1.
	/// </summary>
	private int mMaxSteps = -1;
	Dictionary<GameObject,string> mTileNames;
	/// <summary>
	/// Level and chapter values are cached here, with -1 meaning not yet worked out from the scene
	/// name.
	/// </summary>
	int mLevelNumber = -1;
	int mChapterNumber = -1;
	int mAbsoluteLevelNumber = -1;
	public GameObject hintDisplay;
	/// <summary>
	/// Flat list of triples (key robot, teleporter under it, stop tile moved onto that teleporter),
	/// so triple k starts at index 3k; mOriginalStopTilePositions[k] holds that stop tile's real
	/// position.
	/// </summary>
	List<GameObject> mIntroEntities;
	List<Vector3>mOriginalStopTilePositions;
	/// <summary>
	/// True from SetupIntroSequence until OnIntroSequenceFinished; while set,
	/// FadeInTeleportersIfNecessary keeps the teleporter number plates hidden.
	/// </summary>
	bool mIsLevelIntroSequencePlaying;
	/// <summary>
	/// Counter rather than flag because several elevator introductions can overlap; each
	/// AnimateElevatorIntroduction adds one and OnElevatorIntroductionFinished removes one.
	/// </summary>
	int mNumElevatorIntroductionsPlaying;
	/// <summary>
	/// Robot-movement and conveyor states from the previous LateUpdate, so sound events are posted
	/// only when the state changes, not every frame.
	/// </summary>
	bool mAreAnyRobotsMoving;
	bool mAreAnyKeyRobotsMoving;
	bool mAreAnyRobotsOnConveyor;
	/// <summary>
	/// Guards so ConstructEnvironment and SetupLevelSpecificArt, which Update keeps calling, each
	/// do their work only once.
	/// </summary>
	bool mEnvironmentCreated;
	bool mArtReplaced;
	/// <summary>
	/// Level-finish sequence state: shown means the menu was opened, heart-shown means the overlay
	/// chain began, and animating means a screen touch may still skip ahead; AreDialogsSafe reads
	/// all three.
	/// </summary>
	bool mLevelCompleteShown;
	bool mHeartAnimationShown;
	bool mAnimatingForLevelFinish;
	bool mLamented;
	bool mTeleportersFadedIn;
	
	
	/// <summary>
	/// Cleared by Update before every robot's blocking action in an idle step, so it only reports a
	/// toggle made during the current step.
	/// </summary>
	public bool electricityToggledThisStep {
		get;
		set;
	}
	
	/// <summary>
	/// Heart count of this run if it was not already among the level's recorded heart solutions,
	/// else -1; set in RegisterLevelComplete.
	/// </summary>
	public int newlyUnlockedSolution {
		get;
		set;
	}
	
	public int maxSteps {
		get { return mMaxSteps; }
		set { mMaxSteps = value; }
	}
	
	/// <summary>
	/// True once the player has started the run, judged only by the first key robot; false when
	/// there are no key robots.
	/// </summary>
	public bool started {
		get {
			return mKeyRobots != null && mKeyRobots.Count > 0 && mKeyRobots[0].started == true;
		}
	}
	
	public bool isLevelIntroSequencePlaying {
		get {
			return mIsLevelIntroSequencePlaying;
		}
	}
	
	public bool areAnyElevatorIntroductionsPlaying {
		get {
			return mNumElevatorIntroductionsPlaying > 0;
		}
	}
	
	public bool lamented {
		get { return mLamented; }
	}
	
	/// <summary>
	/// Order matters: goal elevators are cloned before AdjustZValues so the clones also get depth
	/// values, and TakeSnapshot runs before SetupIntroSequence moves robots and stop tiles, so
	/// resets return to the real level layout rather than the staged intro one.
	/// </summary>
	void Awake () {
		ConstructEnvironment();
		SetupLevelSpecificArt();
		CreateGoalElevators();
		AdjustZValues();
		
		mKeyRobots = new List<Robot>();
		
		// Black falls back to orange and white falls back to blue, so each slot holds at most one
		// robot; a level with none of the four leaves the list empty.
		GameObject black = GameObject.Find("ROBOT_black");
		if (black != null) {
			mKeyRobots.Add(black.GetComponent<Robot>());
		} else {
			GameObject orange = GameObject.Find("ROBOT_orange");
			if (orange != null) {
				mKeyRobots.Add(orange.GetComponent<Robot>());
			}
		}
		
		GameObject white = GameObject.Find ("ROBOT_white");
		if (white != null) {
			mKeyRobots.Add(white.GetComponent<Robot>());
		} else {
			GameObject blue = GameObject.Find("ROBOT_blue");
			if (blue != null) {
				mKeyRobots.Add(blue.GetComponent<Robot>());
			}
		}
		
		mAllRobots = AllRobots();
		mBatteries = AllBatteries();
		TakeSnapshot();
		
		SetupIntroCinematic();
		SetupIntroSequence();
		SetupEndingCinematic();
	}
	
	/// <summary>
	/// Runs from Awake and again every Update; mArtReplaced is set only after sprites were found.
	/// Once set, no sprite is renamed again, which matters because the Tile_Grey branch appends
	/// "_Blue" to the current name and repeating it would stack suffixes.
	/// </summary>
	void SetupLevelSpecificArt()
	{
		if (mArtReplaced)
		{
			return;
		}
		
		if (ChapterNumber() != 1 && ChapterNumber() != 4)
		{
			return;
		}
		
		// Searches this object's whole hierarchy, inactive objects included, so hidden tiles that
		// appear later are recoloured too.
		List<EMMultiResSprite> sprites = RecursiveComponentsInChildrenIncludingInactive<EMMultiResSprite>(transform);
		if (sprites.Count == 0)
		{
			return;
		}
		mArtReplaced = true;
		for (int i = 0; i < sprites.Count; ++i)
		{
			EMMultiResSprite sprite = sprites[i];
			string spriteName = sprite.spriteName;
			if (spriteName == null)
			{
				continue;
			}
			if (spriteName.Equals("TILE_white") || spriteName.Equals("Tile_White"))
			{
				sprite.spriteName = "Tile_White_Blue";
				sprite.MarkDirty();
			}
			else if (spriteName.Equals("Tile_Grey") || spriteName.Equals("Tile_Hole_Mask") || spriteName.Equals("Tile_Elevator"))
			{
				sprite.spriteName = sprite.spriteName + "_Blue";
				sprite.MarkDirty();
			}
			else if (spriteName.Equals("TILE_hole"))
			{
				sprite.spriteName = "Tile_Hole_Blue";
				sprite.MarkDirty();
			}
			else if (spriteName.Equals("Floor_White_Active"))
			{
				sprite.spriteName = "Tile_White_Active_Blue";
				sprite.MarkDirty();
			}
		}
	}
	
	/// <summary>
	/// The cinematic id is the absolute level number: with 25 levels per chapter, chapter 2 level 1
	/// is absolute level 26 and chapter 4 level 2 is absolute level 77.
	/// </summary>
	void SetupIntroCinematic() {
		if (ChapterNumber() == 2 && LevelNumber() == 1) {
			EMGame.mainGame.GetComponent<CinematicManager>().SetupLevel26Cinematic();	
		}
		if (ChapterNumber() == 3 && LevelNumber() == 1) {
			EMGame.mainGame.GetComponent<CinematicManager>().SetupLevel51Cinematic();	
		}
		if (ChapterNumber () == 4 && LevelNumber() == 1) {
			EMGame.mainGame.GetComponent<CinematicManager>().SetupLevel76Cinematic();	
		}
		if (ChapterNumber () == 4 && LevelNumber() == 2) {
			EMGame.mainGame.GetComponent<CinematicManager>().SetupLevel77Cinematic ();
		}
	}
	
	void SetupEndingCinematic() {
		
		// Setup ending cinematic for the last level of chapter one
		if (ChapterNumber () == 1 && LevelNumber() == 25) {
			EMGame.mainGame.GetComponent<CinematicManager>().SetupLevel25Cinematic();	
		}
		
		// Setup ending cinematic for the last level of chapter two
		if (ChapterNumber () == 2 && LevelNumber() == 25) {
			EMGame.mainGame.GetComponent<CinematicManager>().SetupLevel50Cinematic();	
		}
		
		// Setup ending cinematic for the last level of chapter three
		if (ChapterNumber () == 3 && LevelNumber() == 25) {
			EMGame.mainGame.GetComponent<CinematicManager>().SetupLevel75Cinematic();	
		}
		
		// Setup ending cinematic for the last level of chapter four
		if (ChapterNumber () == 4 && LevelNumber() == 25) {
			EMGame.mainGame.GetComponent<CinematicManager>().SetupLevel100Cinematic();	
		}
				
	}
	
	/// <summary>
	/// Skipped for scene names containing T001. Otherwise it needs a Teleporter somewhere under
	/// ManipulatableTiles to clone as the template.
	/// </summary>
	void CreateGoalElevators() {
		if (Application.loadedLevelName.Contains("T001")) {
			return;
		}
		Transform manipulatableTiles = transform.FindChild("ManipulatableTiles");
		Transform floorTiles = transform.FindChild("FloorTiles");
		Teleporter templateTeleporter = manipulatableTiles.GetComponentInChildren<Teleporter>();		
		int teleporterCount = 0;
		// Clones go under FloorTiles rather than ManipulatableTiles, so the loop never meets its
		// own clones; each gets number 0 and a cinematic id goal_teleporter_0, goal_teleporter_1
		// and so on, in child order.
		foreach (Transform child in manipulatableTiles) {
			if (!child.name.Equals("TILE_red_stop")) {
				continue;
			}
			Teleporter t = ((GameObject) Instantiate (templateTeleporter.gameObject)).GetComponent<Teleporter>();
			t.transform.parent = floorTiles;
			t.transform.position = child.position;
			t.number = 0;
			CinematicControllable c = t.gameObject.GetComponent<CinematicControllable>();
			if (c == null) {
				c = t.gameObject.AddComponent<CinematicControllable>();
			}
			c.startsAsInactive = false;
			c.cinematicID = "goal_teleporter_" + teleporterCount;
			++teleporterCount;
		}
	}
	
	/// <summary>
	/// Makes depth follow screen height: z = (y + 3000) / 20, so a tile at y = 144 gets z 157.2 and
	/// one at y = -144 gets 142.8. Tiles higher up the board therefore lie farther along the z axis
	/// than those below.
	/// </summary>
	void AdjustZValues()
	{
		float offset = 3000f;
		float scale = 20.0f;
		
		Transform manipulatableTilesParent = transform.FindChild("ManipulatableTiles");
		for (int i = 0; i < manipulatableTilesParent.childCount; ++i)
		{
			Transform child = manipulatableTilesParent.GetChild(i);
			child.position = new Vector3(child.position.x, child.position.y, (child.position.y + offset) / scale);
		}

		Transform floorTilesParent = transform.FindChild("FloorTiles");
		for (int i = 0; i < floorTilesParent.childCount; ++i)
		{
			Transform child = floorTilesParent.GetChild(i);
			child.position = new Vector3(child.position.x, child.position.y, (child.position.y + offset) / scale);
		}

	}
	
	/// <summary>
	/// Time.timeScale is global in Unity and Update may have left it at 0, so it is set back to 1
	/// when the level starts.
	/// </summary>
	void Start() {
		Time.timeScale = 1.0f;
		EMEventDispatcher.instance.RegisterEventListener("CINEMATIC_FINISHED", OnCinematicFinished);
		EMEventDispatcher.instance.RegisterEventListener("HeartsChanged", OnHeartsChanged);
		SoundManager.mainSoundManager.SetVariable("Sync_Play", 0);
		StartMusic();
		// -1 means no new heart solution yet; RegisterLevelComplete sets a real count.
		newlyUnlockedSolution = -1;
	}
	
	/// <summary>
	/// Any chapter number outside 1 to 4 falls back to the chapter 1 music.
	/// </summary>
	void StartMusic() {
		if (ChapterNumber() == 1) {
			SoundManager.mainSoundManager.PostEvent("playMusicChapter_01");
		} else if (ChapterNumber() == 2) {
			SoundManager.mainSoundManager.PostEvent("playMusicChapter_02");
		} else if (ChapterNumber() == 3) {
			SoundManager.mainSoundManager.PostEvent("playMusicChapter_03");
		} else if (ChapterNumber() == 4) {
			SoundManager.mainSoundManager.PostEvent("playMusicChapter_04");
		} else {
			SoundManager.mainSoundManager.PostEvent("playMusicChapter_01");
		}
	}
	
	/// <summary>
	/// Handles every CINEMATIC_FINISHED event by starting the intro staging that SetupIntroSequence
	/// prepared, and records the intro as viewed for this chapter and level.
	/// </summary>
	void OnCinematicFinished(string name, object data) {
	  StartIntroSequence();
	  EMGame.mainGame.GetComponent<GameData>().playerProgression.RegisterIntroViewedForLevel( ChapterNumber(), LevelNumber() );
	}
	
	int mHeartsCollected = 0;
	/// <summary>
	/// The sound variable gets the count from before this event, so the first heart sends 0 and the
	/// second sends 1; StopSim(true) sets the count back to 0.
	/// </summary>
	void OnHeartsChanged(string name, object data){
		SoundManager.mainSoundManager.SetVariable("HeartNumber", mHeartsCollected);
		mHeartsCollected++;
	}
	
	/// <summary>
	/// Unregisters both listeners and stops the robot-move and conveyor loops so they do not keep
	/// playing after the level object is gone.
	/// </summary>
	void OnDestroy() {
		if (!Application.loadedLevelName.StartsWith("Level_T001"))
		{
			EMGame.mainGame.GetComponent<CinematicManager> ().StopAllCinematics ();
		}
		EMEventDispatcher.instance.UnregisterEventListener("CINEMATIC_FINISHED", OnCinematicFinished);
		EMEventDispatcher.instance.UnregisterEventListener("HeartsChanged", OnHeartsChanged);
		if (!SoundManager.mainSoundManager.LimitSFX())
		{
			SoundManager.mainSoundManager.PostEvent("stopRobotMove");	
		}
		SoundManager.mainSoundManager.SetVariable("Sync_Play", 0);
		SoundManager.mainSoundManager.PostEvent("stopConveyor");
	}
	
	bool IsKeyRobotMagnetized() {
		foreach (Robot r in mKeyRobots) {
			if (r.isMagnetized) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Needs every key robot on a tile tagged Stop; one robot off the grid (no current tile) is
	/// enough to return false.
	/// </summary>
	public bool AllKeyRobotsOnStopTile() {
		foreach (Robot r in mKeyRobots) {
			Transform currentTile = r.CurrentTile();
			if (currentTile == null || (!currentTile.CompareTag("Stop"))) {
				return false;
			}
		}		
		return true;
	}
	
	/// <summary>
	/// Victory is blocked while the cinematic variable DISABLE_VICTORY has any value or while a key
	/// robot is magnetized.
	/// </summary>
	bool IsVictory() {
		if (EMGame.mainGame.GetComponent<CinematicManager>().GetCinematicControlVariable("DISABLE_VICTORY") != null) {
			return false;
		}
		if (IsKeyRobotMagnetized()) {
			return false;
		}
		return AllKeyRobotsOnStopTile();
	}
	
	/// <summary>
	/// A red robot captures any non-magnetized key robot whose 2D distance is under one tile plus a
	/// margin of 1. The red robot must be active, not magnetized, not disabled and not falling. A
	/// key robot standing on a tile whose name contains "stop" is exempt, so robots already at the
	/// goal cannot be caught.
	/// </summary>
	void CheckAdjacentEnemyRobots() {
		foreach (Robot enemy in mAllRobots) {
			float captureMargin = 1.0f;
			if ((enemy.color == Robot.RobotColor.Red) && (!enemy.isMagnetized) && (!enemy.hasBeenDisabled) && (!enemy.isFalling) && (enemy.gameObject.activeSelf == true)) {
				foreach (Robot keyRobot in mKeyRobots) {
					if (keyRobot.isMagnetized) {
						continue;
					}
					float distToKeyRobot = EMMath.Distance2D(keyRobot.transform.position, enemy.transform.position);
					if (distToKeyRobot < TileData.tileSize + captureMargin) {
						Transform keyRobotTile = keyRobot.CurrentTile();
						if (keyRobotTile != null && keyRobotTile.name.Contains("stop")) {
							continue;
						} else {
							
							keyRobot.Capture(enemy);	
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// 0 with fewer than two key robots, 1 when robot 0 is strictly left of robot 1, and 2
	/// otherwise, including equal x.
	/// </summary>
	public int KeyRobotRelativePosition() {
		if (mKeyRobots.Count < 2) {
			return 0;
		}
		if (mKeyRobots[0].transform.position.x < mKeyRobots[1].transform.position.x) {
			return 1;
		} else {
			return 2;
		}
	}
	
	/// <summary>
	/// Always picks the leftmost key robot: a result of 2 means robot 1 is at or left of robot 0.
	/// Absolute levels up to 24 and 26 to 74 show "&lt;3", even levels 76 to 98 show "=)", odd
	/// levels 77 to 99 and level 100 on show "&lt;3"; 25 and 75 match no branch that shows
	/// anything.
	/// </summary>
	public void ShowHeartsBasedOnLevel() {
		if (Application.loadedLevelName.Contains("T001")) {
			return;
		}
		int absoluteLevelNumber = AbsoluteLevelNumber();
		int keyRobotIndex = KeyRobotRelativePosition() == 2 ? 1 : 0;
		if (absoluteLevelNumber <= 24) {
			Cinematic.ShowLargeSpeechBubble(1, mKeyRobots[keyRobotIndex].gameObject, false, "<3", false);
		}
		else if (absoluteLevelNumber < 75 && absoluteLevelNumber >= 26) {
			Cinematic.ShowLargeSpeechBubble(1, mKeyRobots[keyRobotIndex].gameObject, false, "<3", false);
		}
		else if (absoluteLevelNumber == 75) {
			
		}
		else if (absoluteLevelNumber >= 76 && absoluteLevelNumber <= 98 && absoluteLevelNumber % 2 == 0) {
			Cinematic.ShowLargeSpeechBubble(1, mKeyRobots[keyRobotIndex].gameObject, false, "=)", false);
		}
		else if (absoluteLevelNumber >= 76 && absoluteLevelNumber <= 99 && absoluteLevelNumber % 2 == 1) {
			Cinematic.ShowLargeSpeechBubble(1, mKeyRobots[keyRobotIndex].gameObject, false, "<3", false);
		}
		else if (absoluteLevelNumber >= 100) {
			Cinematic.ShowLargeSpeechBubble(1, mKeyRobots[keyRobotIndex].gameObject, false, "<3", false);
		}
	}
	
	/// <summary>
	/// StopSim(false) freezes the robots where they are without resetting. RegisterLevelComplete
	/// runs before the achievement checks, so those checks follow this run's result being passed to
	/// playerProgression. The save happens before any animation starts.
	/// </summary>
	public void FinishLevel(bool animate = true, bool showHearts = true) {
		StopSim(false);
		RegisterLevelComplete();
		UnlockSingleLevelHeartCollectionAchievement();
		UnlockAllHeartsCollectedAchievement();
		UnlockChapterEndAchievement();
		EMNetworkService.instance.ForceScheduling<EMSnapshotUploadScheduler>(null);
		EMGame.mainGame.GetComponent<SaveManager>().Save();
		int relativePosition = KeyRobotRelativePosition();
		IdleGuards();
		if (showHearts) {
			ShowHeartsBasedOnLevel();
		}
		// Two key robots celebrate together. A lone key robot plays Lament instead, with
		// lamentReplacesCelebration set for the later animation handling.
		if (animate) {
			mAnimatingForLevelFinish = true;
			for (int i = 0; i < mKeyRobots.Count; ++i) {
				if (mKeyRobots.Count > 1) {
					mKeyRobots[i].UpdateAnimationState(Robot.RobotAnimation.Celebrate, 1.0f);
				}
				else {
					mKeyRobots[i].lamentReplacesCelebration = true;
					mKeyRobots[i].UpdateAnimationState(Robot.RobotAnimation.Lament, 1.0f);
				}
			
				// Only on the second robot: when robot 0 is on the left (position 1) both are
				// flipped to x scale -1, otherwise both get +1, so the pair faces the same way.
				if (i > 0) {
					if (relativePosition == 1) {
						mKeyRobots[0].transform.localScale = new Vector3(-1, 1, 1);
						mKeyRobots[i].transform.localScale = new Vector3(-1, 1, 1);
						continue;
					} else {
						mKeyRobots[0].transform.localScale = new Vector3(1, 1, 1);
						mKeyRobots[i].transform.localScale = new Vector3(1, 1, 1);
						continue;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Guarded so that only the first call starts the sound and overlay chain; SkipLevelComplete
	/// also sets the flag so a late call does nothing.
	/// </summary>
	public void CelebrationAnimationComplete() {
		if (!mHeartAnimationShown) {
			mHeartAnimationShown = true;
			SoundManager.mainSoundManager.PostEvent("playLevelComplete");
			BeginHeartOverlayAnimation ();
		}
	}
	
	/// <summary>
	/// Centres the heart overlay on the key robots and moves it half a tile up: robots at x 0 and
	/// 288 put it at x 144. For absolute level 100 with ROBOT_cin present, the midpoint of
	/// ROBOT_black and ROBOT_cin is used. Levels 50 and 51 under the named robot conditions skip
	/// straight to the flash.
	/// </summary>
	void BeginHeartOverlayAnimation()
	{
		Vector3 worldPos = Vector3.zero;
		if (AbsoluteLevelNumber() == 50 && GameObject.Find("ROBOT_black") == null)
		{
			HeartOverlayAnimationComplete();
			return;
		}
		if (AbsoluteLevelNumber() == 51 && GameObject.Find("ROBOT_blue"))
		{
			HeartOverlayAnimationComplete();
			return;
		}
		if (AbsoluteLevelNumber() == 100 && GameObject.Find("ROBOT_cin"))
		{
			GameObject black = GameObject.Find("ROBOT_black");
			worldPos += new Vector3(black.transform.position.x,black.transform.position.y,0);
			GameObject cinematicRobot = GameObject.Find("ROBOT_cin");
			worldPos += new Vector3(cinematicRobot.transform.position.x, cinematicRobot.transform.position.y,0);
			worldPos /= 2;
		}
		else
		{
			for (int i = 0; i < mKeyRobots.Count; i++)
			{
				worldPos += new Vector3(mKeyRobots[i].transform.position.x, mKeyRobots[i].transform.position.y, 0);	
			}
			worldPos /= mKeyRobots.Count;
			
		}
		
		worldPos.y += TileData.tileSize/2;
		// Goes from world to screen through the main camera, then from screen to UI world through
		// the UI camera, so the overlay lands over the robots on screen.
		Vector3 screenPos = Camera.main.WorldToScreenPoint (worldPos);
		Vector3 uiWorldPos = UICamera.mainCamera.ScreenToWorldPoint(screenPos);
		
		LevelMenu levelui = GameObject.Find ("LevelUI").GetComponent<LevelMenu>();
		
		levelui.levelCompleteOverlay.SetActive(true);
		levelui.levelCompleteOverlay.transform.position = uiWorldPos;
		// Starts 30 times larger and shrinks to normal size over one second; the end of that tween
		// continues the chain in HeartOverlayAnimationComplete.
		levelui.levelCompleteOverlay.transform.localScale = new Vector3(30, 30, 1);
		TweenScale.Begin(levelui.levelCompleteOverlay, 1f, Vector3.one).AddOnFinished(HeartOverlayAnimationComplete);
	}
	
	public void HeartOverlayAnimationComplete()
	{
		Flash();
	}
	
	/// <summary>
	/// Start of a tween chain on the flash object: fade in, then Flash Turn To Pink, then Flash
	/// Return To Normal Color, then Flash Fade Out, then Flash Faded Out, each step a quarter of a
	/// second and started by the previous step's finish callback.
	/// </summary>
	public void Flash()
	{
		LevelMenu levelui = GameObject.Find ("LevelUI").GetComponent<LevelMenu>();
		levelui.levelCompleteFlash.SetActive(true);
		TweenAlpha.Begin(levelui.levelCompleteFlash, .25f, 1.0f).AddOnFinished(FlashTurnToPink);
	}
	
	public void FlashTurnToPink()
	{
		// Each link removes itself from the tween that just finished; the later fade-out runs
		// TweenAlpha.Begin on the same object again, and a leftover handler on that tweener would
		// fire again when it finishes.
		UITweener.current.RemoveOnFinished(new EventDelegate(this, "FlashTurnToPink"));
		LevelMenu levelui = GameObject.Find ("LevelUI").GetComponent<LevelMenu>();
		// The menu is opened part way through the flash, while the flash still covers the screen;
		// ShowLevelCompleteMenu ignores calls after the first.
		ShowLevelCompleteMenu();
		TweenColor.Begin(levelui.levelCompleteFlash, .25f, new Color(1f,203f/255f,1f)).AddOnFinished(FlashReturnToNormalColor);
	}
	
	public void FlashReturnToNormalColor()
	{
		UITweener.current.RemoveOnFinished(new EventDelegate(this, "FlashReturnToNormalColor"));
		LevelMenu levelui = GameObject.Find ("LevelUI").GetComponent<LevelMenu>();
		TweenColor.Begin(levelui.levelCompleteFlash, .25f, new Color(1f,51f/255f,85f/255f)).AddOnFinished(FlashFadeOut);
	}
	
	public void FlashFadeOut()
	{
		UITweener.current.RemoveOnFinished(new EventDelegate(this, "FlashFadeOut"));
		LevelMenu levelui = GameObject.Find ("LevelUI").GetComponent<LevelMenu>();
		TweenAlpha.Begin(levelui.levelCompleteFlash, .25f, 0.0f).AddOnFinished(FlashFadedOut);
	}
	
	/// <summary>
	/// End of the normal chain: touches no longer skip, and the menu, if found, starts its own
	/// animations.
	/// </summary>
	public void FlashFadedOut()
	{
		UITweener.current.RemoveOnFinished(new EventDelegate(this, "FlashFadedOut"));
		mAnimatingForLevelFinish = false;
		GameObject levelCompleteMenu = GameObject.Find ("LevelCompleteMenu");
		if (levelCompleteMenu != null) {
			levelCompleteMenu.GetComponent<LevelCompleteMenu>().StartAnimations();
		}
	}
	
	/// <summary>
	/// Opens the level-complete menu at most once per run; StopSim(true) clears the flag.
	/// </summary>
	public void ShowLevelCompleteMenu() {
		if (!mLevelCompleteShown) {
			mLevelCompleteShown = true;
			EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("LevelCompleteMenu", 108f);
		}
	}
	
	/// <summary>
	/// Skips the rest of the heart and flash chain: destroying the tweener components also drops
	/// their finish callbacks, so no later link runs and FlashFadedOut never fires. That is why
	/// this method starts the menu animations itself.
	/// </summary>
	void SkipLevelComplete()
	{
		// this function should only be called by update call
		if (!mAnimatingForLevelFinish)
		{
			return;
		}
		
		LevelMenu levelui = GameObject.Find ("LevelUI").GetComponent<LevelMenu>();
		mHeartAnimationShown = true;
		mAnimatingForLevelFinish = false;
		
		// destroy all the tweens
		UITweener[] flashTweens = levelui.levelCompleteFlash.GetComponents<UITweener>();
		foreach(UITweener tween in flashTweens)
		{
			GameObject.Destroy(tween);
		}
		UITweener[] overlayTweens = levelui.levelCompleteOverlay.GetComponents<UITweener>();
		foreach(UITweener tween in overlayTweens)
		{
			GameObject.Destroy(tween);
		}
		
		// disable both overlays
		levelui.levelCompleteFlash.SetActive(false);
		levelui.levelCompleteOverlay.SetActive(false);
		
		ShowLevelCompleteMenu();
	  	
	  	// start the animations of the level complete menu a frame later
	  	// avoids z-order and button issues because the menu will not be drawn (and buttons registered) synchronously
	  	StartCoroutine("StartLevelCompleteMenuAnimationsAfterDelay");
	}
	
	IEnumerator StartLevelCompleteMenuAnimationsAfterDelay()
	{
		// Yielding 0 waits one frame before finding the menu that ShowLevelCompleteMenu has just
		// opened.
		yield return 0;
		GameObject.Find("LevelCompleteMenu").GetComponent<LevelCompleteMenu>().StartAnimations();
	}
	 
	/// <summary>
	/// Only fires on the final level of a chapter, where the level number equals
	/// ChapterProgression.NumLevels; each of chapters 1 to 4 has its own achievement.
	/// </summary>
	void UnlockChapterEndAchievement()
	{
		PlayerProgression playerProgression = EMGame.mainGame.GetComponent<GameData>().playerProgression;
		// check if we need to unlock a chapter end achievement
	    if (LevelNumber() == ChapterProgression.NumLevels)
	    {
			int chapterNumber = ChapterNumber();
			if (chapterNumber == 1)
			{
				playerProgression.UnlockAchievement(AchievementInfo.Achievement.LoveAtFirstByte);
			}
			else if (chapterNumber == 2)
			{
				playerProgression.UnlockAchievement(AchievementInfo.Achievement.NutsABoltYou);
			}
			else if (chapterNumber == 3)
			{
				playerProgression.UnlockAchievement(AchievementInfo.Achievement.HeadOverWheels);
			}
			else if (chapterNumber == 4)
			{
				playerProgression.UnlockAchievement(AchievementInfo.Achievement.YouComputeMe);
			}
	    }
	}
	
	/// <summary>
	/// Adds up the heart solution counts of every level in the current chapter and unlocks the
	/// chapter's achievement only when the total is exactly 75.
	/// </summary>
	void UnlockAllHeartsCollectedAchievement()
	{
		PlayerProgression playerProgression = EMGame.mainGame.GetComponent<GameData>().playerProgression;
		// check if we need to unlock a all hearts collected achievement
		int numHeartSolutions = 0;
		for (int i = 0; i < ChapterProgression.NumLevels; ++i)
		{
			List<int> heartSolutions = playerProgression.HeartSolutionsForLevel(ChapterNumber(), i + 1);
			numHeartSolutions += heartSolutions.Count;
		}
		
		if (numHeartSolutions == 75)
		{
			int chapterNumber = ChapterNumber();
			if (chapterNumber == 1)
			{
				playerProgression.UnlockAchievement(AchievementInfo.Achievement.ALotOfLove);
			}
			else if (chapterNumber == 2)
			{
				playerProgression.UnlockAchievement(AchievementInfo.Achievement.NoLoveLost);
			}
			else if (chapterNumber == 3)
			{
				playerProgression.UnlockAchievement(AchievementInfo.Achievement.WithHeavyHearts);
			}
			else if (chapterNumber == 4)
			{
				playerProgression.UnlockAchievement(AchievementInfo.Achievement.EveryHeartsClub);
			}
		}	
	}
	
	/// <summary>
	/// Chapter 4 levels with an even absolute number use the second set of three achievements:
	/// level 78 with 2 hearts unlocks Duet, while level 77 with 2 hearts unlocks Heart2Heart. Zero
	/// hearts unlocks nothing.
	/// </summary>
	void UnlockSingleLevelHeartCollectionAchievement()
	{
		PlayerProgression playerProgression = EMGame.mainGame.GetComponent<GameData>().playerProgression;
		int collectedHearts = CollectedHearts();
    	 // check if we need to unlock the achievement
    	bool shouldUnlockBirthdayAchievements = false;
    	if (ChapterNumber() == 4 && (AbsoluteLevelNumber() % 2 == 0))
    	{
    		shouldUnlockBirthdayAchievements = true;
    	}
    	if (!shouldUnlockBirthdayAchievements)
    	{
    		// regular version of achievements
    		 if (collectedHearts == 1)
		    {
		      playerProgression.UnlockAchievement(AchievementInfo.Achievement.OwnerOfALonelyHeart);
		    }
		    else if (collectedHearts == 2)
		    {
		      playerProgression.UnlockAchievement(AchievementInfo.Achievement.Heart2Heart);
		    }
		    else if (collectedHearts == 3)
		    {
		      playerProgression.UnlockAchievement(AchievementInfo.Achievement.HeartHeartHeart);
		    }
    	}
    	else
    	{
    		// birthday achievements for second day levels
    		if (collectedHearts == 1)
		    {
		      playerProgression.UnlockAchievement(AchievementInfo.Achievement.OneHitWonder);
		    }
		    else if (collectedHearts == 2)
		    {
		      playerProgression.UnlockAchievement(AchievementInfo.Achievement.Duet);
		    }
		    else if (collectedHearts == 3)
		    {
		      playerProgression.UnlockAchievement(AchievementInfo.Achievement.HarmonicTriad);
		    }
    	}
	}
	
	// Generic script functions
	public bool ShouldUpdate () {
		return EMDialogQueue.mainQueue.AnyDialogsOpen() == false && 
		EMGame.mainGame.GetComponent<EMMenuStack>().AnyMenusOpen() == false &&
		IsHintDisplayVisible() == false && 
		EMGame.mainGame.GetComponent<EMSceneTransitioner>().IsTransitioning() == false;
	}
	
	/// <summary>
	/// Fades in every teleporter number plate once, on the first frame when play is not disabled by
	/// the LEVEL_DISABLE_PLAY variable, the intro or an elevator introduction.
	/// </summary>
	void FadeInTeleportersIfNecessary()
	{
		CinematicManager cinematicManager = EMGame.mainGame.GetComponent<CinematicManager>();
		bool shouldDisablePlay = cinematicManager.IsCinematicControlVariableSet("LEVEL_DISABLE_PLAY") || isLevelIntroSequencePlaying || areAnyElevatorIntroductionsPlaying;
		if (!shouldDisablePlay && mTeleportersFadedIn == false) {
			mTeleportersFadedIn = true;
			List<Teleporter> teleporters = RecursiveComponentsInChildrenIncludingInactive<Teleporter>(transform);
			for (int i = 0; i < teleporters.Count; i++) {
				Teleporter t = teleporters[i];
				t.FadeNumberPlateIn();
			}
		}
	}
	
	/// <summary>
	/// Turns along the axis with a gap over 1 unit, horizontal first: source (0, 0) and target
	/// (144, 10) gives direction (1, 0). When both gaps are 1 or less the direction is left as it
	/// is.
	/// </summary>
	void MakeRobotFaceOtherRobot(GameObject source, GameObject target) {
        float x = 0f, y = 0f;
        if (Mathf.Abs(source.transform.position.x - target.transform.position.x) > 1f) {
			x = Mathf.Sign(target.transform.position.x - source.transform.position.x);
        } else if (Mathf.Abs(source.transform.position.y - target.transform.position.y) > 1f) {
			y = Mathf.Sign(target.transform.position.y - source.transform.position.y);
        } else {
            return;
        }
		source.GetComponent<Robot>().ChangeDirection(new Vector2(x, y));
	}
	
	/// <summary>
	/// Marks the captured robot disabled, starts its capture animation after 0.4 seconds and turns
	/// each robot that reports a valid capture towards it before playing their Capture animation.
	/// </summary>
	void HandleCapture(Robot capturedRobot) {
		capturedRobot.hasBeenDisabled = true;
		EMGame.mainGame.GetComponent<GameData>().playerProgression.UnlockAchievement(AchievementInfo.Achievement.ForbiddenLove);	
		capturedRobot.PlayCaptureAnimationAfterDelay(0.4f);
		List<Robot> capturingRobots = capturedRobot.ValidCapturingRobots();
		for (int i = 0; i < capturingRobots.Count; i++) {
			MakeRobotFaceOtherRobot(capturingRobots[i].gameObject,capturedRobot.gameObject);
			capturingRobots[i].UpdateAnimationState(Robot.RobotAnimation.Capture, 1.0f);
		}
	}
	
	/// <summary>
	/// Order within a frame: recolour check, touch-to-skip, pause gate, scenery, teleporter fade,
	/// capture check, victory check, lament. Stepping happens only after the run has started.
	/// </summary>
	void Update() {
		SetupLevelSpecificArt();
		// Only the first touch's Began phase counts, so holding a finger down does not skip again
		// on later frames.
		if (mAnimatingForLevelFinish && Input.touchCount > 0) {
			if (Input.GetTouch(0).phase == TouchPhase.Began) {
				SkipLevelComplete();
			}
		}
		if (!ShouldUpdate()) {
			Time.timeScale = 0f;
			return;
		}
		Time.timeScale = 1f;
		// Retried every frame because it does nothing until EMPlatformSpecificDataManager exists.
		ConstructEnvironment();
		FadeInTeleportersIfNecessary();
		if (IsAnyEntityBusy() == false && mKeyRobots[0].started && EMGame.mainGame.GetComponent<CinematicManager>().IsCinematicControlVariableSet("DISABLE_CAPTURE") == false) {
			CheckAdjacentEnemyRobots();
		}
		// FinishLevel stops the robots, so the started check fails on later frames and victory is
		// handled once per run.
		if (mKeyRobots[0].started && (IsAnyEntityBusy() == false) && IsVictory()) {
			FinishLevel();
		}
		
		Lament();
	    // Do not move until the simulation has been started by the user
	    if (!mKeyRobots[0].started)
	    {
	      return;
	    }
	    
	    // Each stage below re-checks IsAnyEntityBusy because the stage before it may have set a
	    // robot or battery moving; a busy entity defers the rest of the step to a later frame.
	    if (IsAnyEntityBusy() == false) {
	      mAllRobots.ForEach(i => i.TryToFall());
	      CheckBatteriesPlaced();
	      for (int i = 0; i < mBatteries.Count; ++i)
	      {
	        mBatteries[i].GetComponent<Fallable>().TryToFall ();
	      }
	    }
	
	    if (IsAnyEntityBusy() == false) {
	      // With a budget of 3 the simulation takes three more idle steps and then halts at 0; -1
	      // never reaches this halt.
	      if (mMaxSteps == 0) {
	        return;
	      } else if (mMaxSteps > 0) {
	        --mMaxSteps;
	      }
	    }
	    
	    // Stepping stops for good once a key robot is disabled; Lament above has already switched
	    // the animations.
	    if (IsAnyKeyRobotDisabled()) {
	      return;
	    }
	    
	    if (!IsAnyEntityBusy()) {
	      for (int i = 0; i < mAllRobots.Count; ++i) {
	        if (mAllRobots[i].hasBeenCaptured && mAllRobots[i].CaptureIsStillValid()) {
	          HandleCapture(mAllRobots[i]);
	        }
	      }
	    }
	    
	    if (IsAnyKeyRobotDisabled()) {
	      return;
	    }
	
	    if (IsAnyEntityBusy() == false) {
	        electricityToggledThisStep = false;
	      for (int i = 0; i < mAllRobots.Count; ++i) {
	        Robot r = mAllRobots[i];
	        r.TryToTakeNextBlockingAction();
	      }
	    }
	
	    // Magnetization keeps running every frame, even while entities are busy.
	    mAllRobots.ForEach(i => i.ContinueMagnetization());
	    // Repeats full passes until one pass does nothing: batteries act first, then key robots,
	    // then the other robots, with the key robots skipped in the last call so none acts twice
	    // in a pass.
	    if (IsAnyEntityBusy() == false) {
	      bool actionTaken = true;
	      while (actionTaken) {
	        actionTaken = false;
	        if (BatteryTryToTakeNextStandardAction())
	        {
	          actionTaken = true;
	        }
	        if (RobotTryToTakeNextStandardAction(mKeyRobots, null))
	        {
	          actionTaken = true;
	        }
	        if (RobotTryToTakeNextStandardAction(mAllRobots, mKeyRobots))
	        {
	           actionTaken = true;
	        }
	      }
	    }
	}
	
	/// <summary>
	/// Every battery is asked each pass, not just until the first one acts; the result is true if
	/// any battery acted.
	/// </summary>
	bool BatteryTryToTakeNextStandardAction() {
		bool actionTaken = false;

		for (int i = 0; i < mBatteries.Count; ++i)
		{
			bool tookAction = mBatteries[i].GetComponent<Pushable>().TryToTakeNextStandardAction();
			if (tookAction)
			{
				actionTaken = true;
			}
		}
		return actionTaken;
	}
	
	
	/// <summary>
	/// Robots listed in exceptions are skipped; each robot gets the key robot list for its
	/// decision, and the result is true if any robot acted.
	/// </summary>
	bool RobotTryToTakeNextStandardAction(List<Robot> robots, List<Robot> exceptions) {
		bool actionTaken = false;
		for (int i = 0; i < robots.Count; ++i) {
	        if (exceptions != null && exceptions.Contains(robots[i])) {
	          continue;
	        }
	        bool tookAction = robots[i].TryToTakeNextStandardAction(mKeyRobots);
	        if (tookAction)
	        {
	          actionTaken = true;
	        }
	      }
		return actionTaken;
	}
	
	/// <summary>
	/// Runs every frame: while any key robot is disabled, the others that are not falling or being
	/// electrocuted play Lament and mLamented stays set until StopSim(true).
	/// </summary>
	void Lament () {
      bool anyKeyRobotDisabled = false;
      for (int i = 0; i < mKeyRobots.Count; ++i) {
        if (mKeyRobots[i].hasBeenDisabled) {
          anyKeyRobotDisabled = true;
        }
      }
	
      if (anyKeyRobotDisabled) {
        mLamented = true;
        for (int i = 0; i < mKeyRobots.Count; ++i) {
          if (!mKeyRobots[i].isFalling && mKeyRobots[i].currentAnimation != Robot.RobotAnimation.Electrocute) {
            mKeyRobots[i].UpdateAnimationState(Robot.RobotAnimation.Lament, 1);
          }
        }
        IdleGuards();
      }
	}
	
	/// <summary>
	/// Makes each red robot that is not falling, electrocuted, capturing or already disabled face
	/// down and go idle. Setting hasBeenDisabled means each is handled once. Robots with a
	/// CinematicControllable are left alone, except on absolute level 50.
	/// </summary>
	void IdleGuards () {
      for (int i = 0; i < mAllRobots.Count; ++i) {
		  bool isInCinematic = mAllRobots[i].GetComponent<CinematicControllable>() != null && AbsoluteLevelNumber() != 50;
	      if (mAllRobots[i].color == Robot.RobotColor.Red && !mAllRobots[i].isFalling && mAllRobots[i].currentAnimation != Robot.RobotAnimation.Electrocute && !isInCinematic && !mAllRobots[i].hasBeenDisabled && mAllRobots[i].currentAnimation != Robot.RobotAnimation.Capture) {
	        mAllRobots[i].hasBeenDisabled = true;
	        mAllRobots[i].ChangeDirection(new Vector2(0, -1));
	        mAllRobots[i].UpdateAnimationState(Robot.RobotAnimation.Idle, 1);
	      }
	    }
	}
	
	/// <summary>
	/// Full reset through StopSim(true), then the level UI resets as well.
	/// </summary>
	public void ResetLevel() {
		StopSim(true);
		GameObject.Find ("LevelUI").GetComponent<LevelMenu>().Reset();
	}
	
	public bool IsAnyRobotBusy() {
	    for (int i = 0; i < mAllRobots.Count; ++i) {
		  Robot robot = mAllRobots[i];
	      if (robot.IsBusy()) {
	        return true;
	      }
	    }
	    return false;
	}
	
	/// <summary>
	/// Busy means any robot reports IsBusy, or any battery is falling or being pushed.
	/// </summary>
	public bool IsAnyEntityBusy() {
	    if (IsAnyRobotBusy()) {
	      return true;
	    }

	    for (int i = 0; i < mBatteries.Count; ++i)
	    {
	      Fallable fallable = mBatteries[i].GetComponent<Fallable>();
	      if (fallable.isFalling)
	      {
	        return true;
	      }
		  Pushable pushable = mBatteries[i].GetComponent<Pushable>();
	      if (pushable.isMoving)
	      {
	        return true;
	      }
	    }
	    return false;
	}
	
	public bool IsAnyKeyRobotDisabled() {
	    for (int i = 0; i < mKeyRobots.Count; ++i) {
	      Robot robot = mKeyRobots[i];
	      if (robot.hasBeenDisabled) {
	        return true;
	      }
	    }
	    return false;
	}
	
	/// <summary>
	/// Tile caches are cleared at start so robots look up tiles again after the player has
	/// rearranged them.
	/// </summary>
	public void StartSim() {
	    mAllRobots.ForEach(i => i.started = true);
	    mAllRobots.ForEach(i => i.ClearTileCache());
	    SnapTiles();
	}
	
	/// <summary>
	/// With reset false only the robots stop; FinishLevel uses that to keep the final layout on
	/// screen. With reset true, tiles, robots, batteries, snapshotted objects, per-run flags, the
	/// speech bubble and the music all return to their starting state.
	/// </summary>
	public void StopSim(bool reset = true) {
		mAllRobots.ForEach(i => i.started = false);
	    if (reset) {
	      UnsnapTiles();
	      mAllRobots.ForEach(i => i.Reset());
	      mBatteries.ForEach(i => i.GetComponent<Pushable>().Reset());
	      mBatteries.ForEach(i => i.GetComponent<Fallable>().Reset());
		  mHeartsCollected = 0;
			mLevelCompleteShown = false;
			mHeartAnimationShown = false;
			mAnimatingForLevelFinish = false;
			electricityToggledThisStep = false;
			mLamented = false;
			newlyUnlockedSolution = -1;
			mMaxSteps = -1;
			Cinematic.HideLargeSpeechBubble(1);
			RestoreLastSnapshot();
			StartMusic();
	    }
	}
	
	/// <summary>
	/// Takes only direct children of the Entities object whose names start with ROBOT_, not nested
	/// objects.
	/// </summary>
	public List<Robot> AllRobots() {
		List<Robot> res = new List<Robot>();
		GameObject entities = GameObject.Find("Entities");
		foreach (Transform child in entities.transform) {
			if (child.gameObject.name.StartsWith("ROBOT_")) {
				res.Add(child.GetComponent<Robot>());
			}
		}
		return res;
	}

	public List<GameObject> AllBatteries()
	{
		List<GameObject> res = new List<GameObject> ();
		
		GameObject entities = GameObject.Find ("Entities");
		
		foreach (Transform child in entities.transform) {
			if (child.gameObject.name.EndsWith("battery")) {
				res.Add(child.gameObject);
			}
		}
		return res;
	}
		
	/// <summary>
	/// Entities lower on screen get a higher sorting order: y = 300 gives -300 and y = -144 gives
	/// 144. Batteries are pushed to -10000, and objects tagged Magnet get one tile size added on
	/// top.
	/// </summary>
	void UpdateEntityDepthSorting() {
	    GameObject entities = GameObject.Find("Entities");
	    SpriteRenderer[] renderers = entities.GetComponentsInChildren<SpriteRenderer>();
	    foreach (SpriteRenderer renderer in renderers) {
	      if (!renderer.CompareTag("Battery")) {
	        renderer.sortingOrder = -(int)renderer.transform.position.y;
	      } else {
	        renderer.sortingOrder = -10000;
	      }
	      if (renderer.CompareTag("Magnet")) {
	        renderer.sortingOrder += (int)TileData.tileSize;
	      }
	    }
	}
	
	void LateUpdate() {
		UpdateEntityDepthSorting();
		UpdateRobotMovingSFX();
		UpdateConveyorSFX();
	}
	
	/// <summary>
	/// If any robot has no current tile the method returns before changing anything, so the last
	/// posted conveyor state stays in place that frame; otherwise play or stop is posted only when
	/// the on-conveyor state flips.
	/// </summary>
	void UpdateConveyorSFX ()
	{
		bool onConveyor = false;
		for (int i = 0; i < mAllRobots.Count; ++i) {
			Robot robot = mAllRobots[i];
			if (robot.CurrentTile() == null) {
				return;
			}
	      if (robot.CurrentTile().CompareTag("Conveyor")) {
	        onConveyor = true;
	      }
	    }
		
		if( onConveyor != mAreAnyRobotsOnConveyor )
		{
			mAreAnyRobotsOnConveyor = onConveyor;
			if( mAreAnyRobotsOnConveyor )
			{
				SoundManager.mainSoundManager.PostEvent("playConveyor");
			}
			else
			{
				SoundManager.mainSoundManager.PostEvent("stopConveyor");
			}
		}
	}
	
	/// <summary>
	/// Edge-triggered like the conveyor sound: a menu, dialog, hint or an unstarted run counts as
	/// not moving. The move sound respects LimitSFX, while the Sync_Play variable follows black or
	/// white robot movement either way.
	/// </summary>
	void UpdateRobotMovingSFX()
	{
		bool isAnyRobotMoving = false;
		bool isBlackOrWhiteRobotMoving = false;
		for (int i = 0; i < mAllRobots.Count; ++i)
		{
			if (mAllRobots[i].isMoving)
			{
				isAnyRobotMoving = true;
				if (mAllRobots[i].color == Robot.RobotColor.Black || mAllRobots[i].color == Robot.RobotColor.White)
				{
					isBlackOrWhiteRobotMoving = true;
				}
			}
		}
		
		if (EMGame.mainGame.GetComponent<EMMenuStack>().AnyMenusOpen() || EMDialogQueue.mainQueue.AnyDialogsOpen() || IsHintDisplayVisible() || !mKeyRobots[0].started)
		{
			isAnyRobotMoving = false;
			isBlackOrWhiteRobotMoving = false;
		}
	
		if (!SoundManager.mainSoundManager.LimitSFX())
		{
			if (mAreAnyRobotsMoving == false && isAnyRobotMoving)
			{
				SoundManager.mainSoundManager.PostEvent("playRobotMove");
			}
			else if (mAreAnyRobotsMoving == true && isAnyRobotMoving == false)
			{
				SoundManager.mainSoundManager.PostEvent("stopRobotMove");	
			}
		}
		
		if (mAreAnyKeyRobotsMoving == false && isBlackOrWhiteRobotMoving)
		{
			SoundManager.mainSoundManager.SetVariable("Sync_Play", 1);
		}
		else if (mAreAnyKeyRobotsMoving == true && isBlackOrWhiteRobotMoving == false)
		{
			SoundManager.mainSoundManager.SetVariable("Sync_Play", 0);
		}	
		
		mAreAnyRobotsMoving = isAnyRobotMoving;
		mAreAnyKeyRobotsMoving = isBlackOrWhiteRobotMoving;
	}
	
	/// <summary>
	/// A heart counts as collected when its object under Entities is inactive, so hidden hearts are
	/// counted and visible ones are not.
	/// </summary>
	public int CollectedHearts() {
		int res = 0;
		foreach (Transform child in transform.FindChild("Entities")) {
			if (child.name.Contains("heart") && child.gameObject.activeSelf == false) {
				res++;
			}
		}
		return res;
	}
	
	/// <summary>
	/// Parses the scene name after removing "Level_T" or "Level_": "Level_037" gives 37 and
	/// "Level_T002" gives 2. Any other leftover text makes int.Parse throw.
	/// </summary>
	public int AbsoluteLevelNumber() {
		if (mAbsoluteLevelNumber == -1) {
			string str = Application.loadedLevelName;
			str = str.Replace("Level_T", string.Empty);
			str = str.Replace("Level_", string.Empty);
			mAbsoluteLevelNumber = int.Parse(str);
		}
		return mAbsoluteLevelNumber;
	}
	
	public int LevelNumber() {
		if (mLevelNumber == -1) {
			// Wraps the absolute number into the chapter: with NumLevels 25, absolute 37 gives (36
			// % 25) + 1 = 12. This matches ChapterNumber's blocks only when NumLevels is 25.
			mLevelNumber = (AbsoluteLevelNumber() - 1) % ChapterProgression.NumLevels + 1; 
		}
		return mLevelNumber;
	}
	
	// Returns a number between 1-4 saying which type of level this is.
	public int ChapterNumber() {
		// Blocks of 25: 1 to 25 is chapter 1, 26 to 50 chapter 2, 51 to 75 chapter 3, and
		// everything from 76 is chapter 4.
		if (mChapterNumber == -1) {
		  int absoluteLevelNumber = AbsoluteLevelNumber();
			if (absoluteLevelNumber < 26) {
				mChapterNumber = 1;
			} else if (absoluteLevelNumber < 51) {
				mChapterNumber = 2;
			} else if (absoluteLevelNumber < 76) {
				mChapterNumber = 3;
			} else {
				mChapterNumber = 4;
			}
		}
		return mChapterNumber;
	}
	
	/// <summary>
	/// Must run before playerProgression records this completion: the passed event is checked
	/// against the outro flag, and each first-heart event is checked against the solutions recorded
	/// so far. Per-level event names are sent only for absolute levels 25 and below.
	/// </summary>
	void RegisterLevelCompleteFlurryEvents(PlayerProgression playerProgression) {
		int absoluteLevelNumber = AbsoluteLevelNumber();
		if (!playerProgression.HasOutroBeenViewedForLevel( ChapterNumber(), LevelNumber() ))
		{
			EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("progress_level_passed");	
			if (absoluteLevelNumber <= 25) {
				EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("level_" + absoluteLevelNumber +
					"_passed","num_hearts",CollectedHearts().ToString() );
			}
		}
		
		int heartsCollected = CollectedHearts();
		List<int> heartSolutions = playerProgression.HeartSolutionsForLevel(ChapterNumber(), LevelNumber());
		if (heartsCollected == 1 && !heartSolutions.Contains(1)) {
			EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("progress_tl_first_1_heart_solution");
			if (absoluteLevelNumber <= 25) {
				EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("level_" + absoluteLevelNumber + "_1_heart");	
			}
		}
		if (heartsCollected == 2 && !heartSolutions.Contains(2)) {
			EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("progress_tl_first_2_heart_solution");
			if (absoluteLevelNumber <= 25) {
				EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("level_" + absoluteLevelNumber + "_2_heart");
			}
		}
		if (heartsCollected == 3 && !heartSolutions.Contains(3)) {
			EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("progress_tl_first_3_heart_solution");
			if (absoluteLevelNumber <= 25) {
				EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("level_" + absoluteLevelNumber + "_3_heart");	
			}
		}
		if (Application.loadedLevelName.Contains("T001")) {
			EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("onboard_level_1_tutorial_complete");
		} else if (Application.loadedLevelName.Contains("T002")) {
			EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("onboard_level_2_tutorial_complete");
		}
	}
	
	/// <summary>
	/// The solution list is read before RegisterLevelComplete stores this run: earlier solutions
	/// {1} and a 2-heart run set newlyUnlockedSolution to 2, while a repeat 1-heart run leaves it
	/// at -1.
	/// </summary>
	public void RegisterLevelComplete() {
	   	PlayerProgression playerProgression = EMGame.mainGame.GetComponent<GameData>().playerProgression;
		RegisterLevelCompleteFlurryEvents(playerProgression);
	    int heartsCollected = CollectedHearts();
	    
	    List<int> heartSolutions = playerProgression.HeartSolutionsForLevel(ChapterNumber(), LevelNumber());
	    if (!heartSolutions.Contains(heartsCollected)) {
			newlyUnlockedSolution = heartsCollected;
	    }
	    
	    playerProgression.RegisterLevelComplete(ChapterNumber(), LevelNumber(), CollectedHearts ());	
	    playerProgression.RegisterOutroViewedForLevel (ChapterNumber(), LevelNumber ());
	}
	
	/// <summary>
	/// A battery lying on a tile with a BatterySwitch is hidden and switches it on. The activeSelf
	/// check makes this happen once per battery until a reset. The achievement is not unlocked in
	/// scenes named with Level_026.
	/// </summary>
	void CheckBatteriesPlaced() {
	    foreach (GameObject battery in mBatteries) {
	      Transform tile = Robot.TileAtPosition(battery.transform.position);
	      if (tile != null) {
	        BatterySwitch batterySwitch = tile.GetComponent<BatterySwitch>();
	        if (batterySwitch != null) {
				if (battery.gameObject.activeSelf){
		          battery.SetActive(false);
		          batterySwitch.Activate();
					if (!Application.loadedLevelName.Contains("Level_026"))
					{
		          		EMGame.mainGame.GetComponent<GameData>().playerProgression.UnlockAchievement(AchievementInfo.Achievement.BatteriesNotIncluded);
					}
				}
	        }
	      }
	    }
	}
	
	public void SetHintDisplay(bool display) {
		if (hintDisplay != null)
		{
			hintDisplay.SetActive(display);
		}
	}
	
	public bool IsHintDisplayVisible() {
		if (hintDisplay != null)
		{
			return hintDisplay.activeSelf;
		}
		return false;
	}
	
	/// <summary>
	/// Breadth-first walk of the hierarchy, so parents come before children; inactive objects are
	/// included because Transform enumeration and GetComponent do not skip them. It returns an
	/// empty list when nothing matches.
	/// </summary>
	public static List<T> RecursiveComponentsInChildrenIncludingInactive<T>(Transform root) where T: MonoBehaviour
	{
		List<T> comps = new List<T> ();
		List<Transform> roots = new List<Transform>();
		roots.Add(root);
		while (roots.Count > 0)
		{
			Transform t = roots[0];
			roots.RemoveAt(0);
			
			T comp = t.GetComponent<T>();
			if (comp != null)
			{
				comps.Add(comp);
			}
			
			foreach(Transform child in t)
			{			
				roots.Add(child);
			}
		}
		return comps;
	}
	
	/// <summary>
	/// Robots keep their own snapshot, which Reset uses later; the other objects go through
	/// Snapshottable and are restored by RestoreLastSnapshot.
	/// </summary>
	public void TakeSnapshot() {
		mAllRobots.ForEach(i => i.Snapshot());
		List<Snapshottable> snapshottableObjects = RecursiveComponentsInChildrenIncludingInactive<Snapshottable>(transform);
		
		foreach (Snapshottable snapshottableObject in snapshottableObjects) {
			snapshottableObject.TakeSnapshot();
		}
	}
	
	void RestoreLastSnapshot()
	{
		List<Snapshottable> snapshottableObjects = RecursiveComponentsInChildrenIncludingInactive<Snapshottable>(transform);
		
		foreach (Snapshottable snapshottableObject in snapshottableObjects) {
			snapshottableObject.RestoreToLastSnapshot();
		}
	}
	
	/// <summary>
	/// Snaps and pulses the player-arranged tiles and snaps the teleporters when a run starts;
	/// UnsnapTiles reverses both on reset.
	/// </summary>
	public void SnapTiles() {
		List<SnappingTile> snappingTiles = RecursiveComponentsInChildrenIncludingInactive<SnappingTile>(transform);

		// snap the robot tiles, then pulse them
		foreach (SnappingTile snappingTile in snappingTiles) {
			snappingTile.Snap(false);
			snappingTile.Pulse();
		}
		
		// snap the teleporters for looping animation
		List<Teleporter> teleporters = RecursiveComponentsInChildrenIncludingInactive<Teleporter>(transform);
		foreach (Teleporter teleporter in teleporters) {
			teleporter.Snap();
		}
	}
	
	public void UnsnapTiles() {
		List<SnappingTile> snappingTiles = RecursiveComponentsInChildrenIncludingInactive<SnappingTile>(transform);
		
		foreach (SnappingTile snappingTile in snappingTiles) {
			snappingTile.Unsnap();
		}
		
		List<Teleporter> teleporters = RecursiveComponentsInChildrenIncludingInactive<Teleporter>(transform);
		foreach (Teleporter teleporter in teleporters) {
			teleporter.Unsnap();
		}
	}
	
	/// <summary>
	/// Returns the closest TILE_red_stop child that is not in exceptions, with ties going to the
	/// earlier child, or null when none is left; passing mIntroEntities gives each key robot a
	/// different stop tile.
	/// </summary>
	Transform NearestStopTile(Vector3 position, List<GameObject> exceptions)
	{
		float d_nearest = float.MaxValue;
		Transform t_nearest = null;
		
		Transform manipulatableTiles = transform.FindChild("ManipulatableTiles");
		foreach (Transform child in manipulatableTiles) {
			if (!child.name.Equals("TILE_red_stop")) {
				continue;
			}
			float d = EMMath.Distance2D(child.transform.position, position);
			if (d < d_nearest && !exceptions.Contains(child.gameObject)) {
				d_nearest = d;
				t_nearest = child;
			}
		}
		return t_nearest;
	}
	
	/// <summary>
	/// Stages the intro for black and white robots standing on teleporters: each robot drops two
	/// tiles below its teleporter and its nearest free stop tile sits on the teleporter. Then it
	/// starts at once, after the scene fade-in, or after a cinematic if one plays.
	/// </summary>
	void SetupIntroSequence()
	{
		if (EMGame.mainGame != null && EMGame.mainGame.GetComponent<CinematicManager>().GetCinematicControlVariable("LEVEL_SUPPRESS_INTRO") != null) {
			// intro sequence was disabled for this level
			return;
		}
		
		// setup an 'intro sequence'
		// "snap" the key robots, elevators, and target tiles out of 'real world' position
		// "rendezvous" the key robots, elevators, and target tiles at a predetermined location
		// start updating the simulation
		mIsLevelIntroSequencePlaying = true;
		mIntroEntities = new List<GameObject>();
		mOriginalStopTilePositions = new List<Vector3>();
		foreach (Robot robot in mAllRobots) {
			if (robot.color != Robot.RobotColor.Black && robot.color != Robot.RobotColor.White) {
				continue;
			}
			Transform t = robot.CurrentTile();
			if (t == null) {
				continue;
			}

			Teleporter teleporter = t.GetComponent<Teleporter>();
			if (teleporter == null) {
				continue;
			}
			Transform stopTile = NearestStopTile(t.transform.position, mIntroEntities);
			mIntroEntities.Add(robot.gameObject);
			mIntroEntities.Add(teleporter.gameObject);
			mIntroEntities.Add(stopTile.gameObject);
			mOriginalStopTilePositions.Add(stopTile.transform.position);

			// robot below teleporter, off the visible area
			Vector3 offset = new Vector3(0, -1, 0) * TileData.tileSize * 2;
			// The robot's local z grows by the teleporter's z plus 1 so it is drawn behind the
			// teleporter; OnElevatorsMovedUp later sets z back to 0.
			offset.z = teleporter.transform.position.z + 1.0f;
			robot.transform.localPosition += offset;
			
			// stop tile at teleporter
			stopTile.transform.position = teleporter.transform.position;
		}
		
		EMSceneTransitioner sceneTransitioner = EMGame.mainGame != null ? EMGame.mainGame.GetComponent<EMSceneTransitioner>() : null;
		// A cinematic may start only after the fade-in; when one plays, OnCinematicFinished starts
		// the sequence instead of this method.
		if (sceneTransitioner && sceneTransitioner.IsTransitioning()) {
			// wait until the transition is no longer in progress before setting up the cinematic
			EMGame.mainGame.GetComponent<EMSceneTransitioner>().fadeInForTransitionComplete += OnFadeInForTransitionComplete;
		} else if (EMGame.mainGame == null || EMGame.mainGame.GetComponent<CinematicManager>().PlayIntroForLevelIfNecessary(ChapterNumber(), LevelNumber()) == false){
			StartIntroSequence();
		}	
	}
	
	/// <summary>
	/// One-shot handler: it unsubscribes itself first so later transitions do not trigger it again.
	/// </summary>
	public void OnFadeInForTransitionComplete(string transitionTarget) {
		EMGame.mainGame.GetComponent<EMSceneTransitioner>().fadeInForTransitionComplete -= OnFadeInForTransitionComplete;
		if (EMGame.mainGame.GetComponent<CinematicManager>().PlayIntroForLevelIfNecessary(ChapterNumber(), LevelNumber()) == false) {
			StartIntroSequence();
		}
	}
	
	/// <summary>
	/// First stage: after a 0.5 second delay every staged stop tile fades out over 0.5 seconds, and
	/// the batch callback moves on to OnStopTilesFadedOut. Each stage adds a fresh EMTweenBatch to
	/// this object.
	/// </summary>
	void StartIntroSequence()
	{
		float delay = 0.5f;
		
		// fade out the stop tiles
		EMTweenBatch batch = gameObject.AddComponent<EMTweenBatch>();
		batch.tweenBatchFinished += OnStopTilesFadedOut;
		for (int i = 0; i < mIntroEntities.Count; i += 3)
		{
			Transform t = mIntroEntities[i + 2].transform;
			TweenAlphaComplex tween = TweenAlphaComplex.Begin(t.gameObject, 0.5f, 0);
			tween.delay = delay;
			batch.AddTween(tween);
		}
		Invoke ("PlayTileAppearSFX", delay);
	}
	
	void PlayTileAppearSFX()
	{
		if (SoundManager.mainSoundManager != null)
		{
			SoundManager.mainSoundManager.PostEvent("playTileAppear");
		}
	}
	
	/// <summary>
	/// Puts each stop tile back at its recorded position while it is invisible, then fades it back
	/// in with the same delay and length.
	/// </summary>
	void OnStopTilesFadedOut(EMTweenBatch batch)
	{
		float delay = 0.5f;
		EMTweenBatch newBatch = gameObject.AddComponent<EMTweenBatch>();
		newBatch.tweenBatchFinished += OnStopTilesFadedIn;
		for (int i = 0; i < mIntroEntities.Count; i += 3)
		{
			Transform t = mIntroEntities[i + 2].transform;
			t.transform.position = mOriginalStopTilePositions[i / 3];
			TweenAlphaComplex tween = TweenAlphaComplex.Begin(t.gameObject, 0.5f, 1);
			tween.delay = delay;
			newBatch.AddTween(tween);
		}
		Invoke("PlayTileAppearSFX", delay);
	}
	
	/// <summary>
	/// Lowers each elevator two tiles over one second before the robot rides it up.
	/// </summary>
	void OnStopTilesFadedIn(EMTweenBatch batch)
	{
		EMTweenBatch newBatch = gameObject.AddComponent<EMTweenBatch>();
		newBatch.tweenBatchFinished += OnElevatorsMovedDown;
		SoundManager.mainSoundManager.PostEvent("playElevator");
		// move the elevators down
		for (int i = 0; i < mIntroEntities.Count; i += 3)
		{			
			GameObject elevator = mIntroEntities[i + 1].GetComponent<Teleporter>().elevator;
			Vector3 offset = new Vector3(0, -1, 0) * TileData.tileSize * 2;
			TweenPosition tweenPosition = TweenPosition.Begin(elevator, 1.0f, elevator.transform.localPosition + offset);
			newBatch.AddTween(tweenPosition);
		}
	}
	
	/// <summary>
	/// Raises elevator and robot together by two tiles: the elevator returns to its starting height
	/// and the robot, which began two tiles below, ends on its own tile.
	/// </summary>
	void OnElevatorsMovedDown(EMTweenBatch batch)
	{
		EMTweenBatch newBatch = gameObject.AddComponent<EMTweenBatch>();
		newBatch.tweenBatchFinished += OnElevatorsMovedUp;
		SoundManager.mainSoundManager.PostEvent("playElevator");
		// move the elevators and robot to animate going through the elevator
		for (int i = 0; i < mIntroEntities.Count; i += 3)
		{
			GameObject robot = mIntroEntities[i];
			GameObject elevator = mIntroEntities[i + 1].GetComponent<Teleporter>().elevator;
			Vector3 offset = new Vector3(0, 1, 0) * TileData.tileSize * 2;
			newBatch.AddTween(TweenPosition.Begin(elevator, 1.0f, elevator.transform.localPosition + offset));
			newBatch.AddTween(TweenPosition.Begin(robot, 1.0f, robot.transform.localPosition + offset));
			robot.GetComponent<Robot>().UpdateAnimationState(Robot.RobotAnimation.Sleep, 1);
		}
	}
	
	/// <summary>
	/// Brings the robots' z back to 0 and plays StartUp; the intro counts as playing for another
	/// half second.
	/// </summary>
	void OnElevatorsMovedUp(EMTweenBatch batch)
	{
		for (int i = 0; i < mIntroEntities.Count; i += 3)
		{
			Robot robot = mIntroEntities[i].GetComponent<Robot>();
			robot.transform.position = new Vector3(robot.transform.position.x, robot.transform.position.y, 0);
			robot.UpdateAnimationState(Robot.RobotAnimation.StartUp, 1);
		}
		Invoke ("OnIntroSequenceFinished", 0.5f);
	}
	
	void OnIntroSequenceFinished() {
		mIsLevelIntroSequencePlaying = false;
		CheckAppRatingNecessity();
	}
	
	/// <summary>
	/// Makes a hidden robot arrive by elevator during play: robot and elevator are shown and the
	/// robot sleeps two tiles below, behind the teleporter. The elevator drops, then both rise, and
	/// the tween's extraData carries elevator then robot through the callbacks.
	/// </summary>
	public void AnimateElevatorIntroduction(GameObject teleporter, GameObject robot) {
		GameObject elevator = teleporter.GetComponent<Teleporter>().elevator;
		robot.SetActive(true);
		elevator.SetActive(true);
		robot.GetComponent<Robot>().UpdateAnimationState(Robot.RobotAnimation.Sleep, 1);
		
		// robot below teleporter, off the visible area
		Vector3 offset = new Vector3(0, -1, 0) * TileData.tileSize * 2;
		offset.z = teleporter.transform.position.z + 1.0f;
		robot.transform.localPosition += offset;
		SoundManager.mainSoundManager.PostEvent("playElevator");
		offset.z = 0;
		TweenPosition tween = TweenPosition.Begin(elevator, 1.0f, elevator.transform.localPosition + offset);
		// These tweens follow Time.timeScale, so they pause while Update holds the time scale at 0
		// for menus or dialogs.
		tween.ignoreTimeScale = false;
		tween.extraData = new GameObject[] {elevator,robot};
		tween.AddOnFinished(OnElevatorIntroductionElevatorMovedDown);
		mNumElevatorIntroductionsPlaying++;
	}
	
	void OnElevatorIntroductionElevatorMovedDown()
	{
		UITweener.current.RemoveOnFinished(new EventDelegate(this, "OnElevatorIntroductionElevatorMovedDown"));
		GameObject[] entities = (GameObject[])UITweener.current.extraData;
		GameObject elevator = entities[0];
		GameObject robot = entities[1];
		
		// start up the elevator and robot to animate going through the elevator
		EMTweenBatch batch = gameObject.AddComponent<EMTweenBatch>();
		batch.tweenBatchFinished += OnElevatorIntroductionElevatorMovedUp;
		SoundManager.mainSoundManager.PostEvent("playElevator");
		Vector3 offset = new Vector3(0, 1, 0) * TileData.tileSize * 2;
		// The elevator-and-robot array is handed on to the batch, so the next callback can find
		// the robot.
		batch.extraData = UITweener.current.extraData;
		TweenPosition tween = TweenPosition.Begin(elevator, 1.0f, elevator.transform.localPosition + offset);
		tween.ignoreTimeScale = false;
		batch.AddTween(tween);		
		tween = TweenPosition.Begin(robot, 1.0f, robot.transform.localPosition + offset);
		tween.ignoreTimeScale = false;
		batch.AddTween(tween);
		robot.GetComponent<Robot>().UpdateAnimationState(Robot.RobotAnimation.Sleep, 1);
	}
	
	void OnElevatorIntroductionElevatorMovedUp(EMTweenBatch batch)
	{
		GameObject[] entities = (GameObject[])batch.extraData;
		GameObject robot = entities[1];
		
		robot.transform.position = new Vector3(robot.transform.position.x, robot.transform.position.y, 0);
		robot.GetComponent<Robot>().UpdateAnimationState(Robot.RobotAnimation.StartUp, 1);
		// The introduction still counts as playing for 1.5 seconds after StartUp begins, which
		// keeps the teleporter plates hidden until then.
		Invoke("OnElevatorIntroductionFinished", 1.5f);
	}
	
	void OnElevatorIntroductionFinished()
	{
		mNumElevatorIntroductionsPlaying--;
	}

	/// <summary>
	/// Runs after each intro. It prompts once from level 10 of a chapter if no version was ever
	/// rated. After the app version changes, it counts levels and prompts once the count reaches 5;
	/// a count of 3 just goes up to 4.
	/// </summary>
	void CheckAppRatingNecessity() {
		string curVersion = EMGenericPluginInterface.AppVersion();
		string lastPromptedVersion = EMGame.mainGame.GetComponent<GameData>().playerProgression.lastRatedVersion;
		int levelsSinceVersionChange = EMGame.mainGame.GetComponent<GameData>().playerProgression.levelsSinceAppVersionChange;
		int levelNum = LevelNumber();
		if (levelNum >= 10 && lastPromptedVersion.Length == 0) {
			// first prompt
			ShowRateAppDialog();
		} else if (lastPromptedVersion.Length > 0) {
			if (!curVersion.Equals(lastPromptedVersion)) {
				if (levelsSinceVersionChange >= 5) {
					ShowRateAppDialog();
				} else {
					EMGame.mainGame.GetComponent<GameData>().playerProgression.levelsSinceAppVersionChange++;
				}
			}
		}
	}
	
	/// <summary>
	/// The dialog is shown only when the network service reports internet, a received hello and
	/// permission to send messages.
	/// </summary>
	void ShowRateAppDialog() {
		if (!EMNetworkService.instance.CanReachInternet() || !EMNetworkService.instance.helloReceived || !EMNetworkService.instance.ShouldSendNetworkMessages()) {
			return;
		}
		EMDialogCreator dialogCreator = EMGame.mainGame.GetComponent<EMDialogCreator>();
		EMModalDialog dialog = dialogCreator.CreateDialog("RateAppDialog");
		EMDialogQueue.mainQueue.ShowDialog(dialog, 0);	
	}
	
	public bool AreAnyRobotsMagnetized () {
		for (int i = 0; i < mAllRobots.Count; ++i) {
			if (mAllRobots[i].isMagnetized) {
				return true;
			}
		}
		return false;
	}
	
	public bool AreAnyRobotsFalling () {
		for (int i = 0; i < mAllRobots.Count; ++i) {
			if (mAllRobots[i].isFalling) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Bounds of the floor tile centres, not their edges; ConstructEnvironment adds its own margins
	/// around it.
	/// </summary>
	Rect FindLevelExtents() {
		// find the bounding rectangle of all FloorTile instances
		Transform floorTilesParentTransform = transform.FindChild("FloorTiles");
		float minX = float.MaxValue;
		float maxX = float.MinValue;
		float minY = float.MaxValue;
		float maxY = float.MinValue;
		for (int i = 0; i < floorTilesParentTransform.childCount; ++i)
		{
			Transform floorTile = floorTilesParentTransform.GetChild(i);
			minX = Mathf.Min(floorTile.transform.position.x, minX);
			maxX = Mathf.Max(floorTile.transform.position.x, maxX);
			minY = Mathf.Min(floorTile.transform.position.y, minY);
			maxY = Mathf.Max(floorTile.transform.position.y, maxY);
		}
		return new Rect(minX, minY, maxX - minX, maxY - minY);
	}
	
	/// <summary>
	/// Builds the scenery once the sprite data manager exists. Everything is placed from the
	/// rounded floor bounds with fixed margins: with floor x from 0 to 576, inner side borders sit
	/// at x = -144 and 720 and outer side borders at -240 and 816.
	/// </summary>
	void ConstructEnvironment() {
		
		// do not create an environment if the EMPlatformSpecificDataManager has not been initialized
		if (EMPlatformSpecificDataManager.instance == null || mEnvironmentCreated) {
			return;
		}
		mEnvironmentCreated = true;
	
		Rect extent = FindLevelExtents();
		
		GameObject environment = new GameObject("Environment");
		environment.transform.parent = transform;
		int tileSize = Mathf.RoundToInt(TileData.tileSize);
		int xMin = Mathf.RoundToInt(extent.xMin);
		int xMax = Mathf.RoundToInt(extent.xMax);
		int yMax = Mathf.RoundToInt(extent.yMax);
		int yMin = Mathf.RoundToInt(extent.yMin);
		
		// create the sides
		for (int i = 0; i < 2; ++i) {
			int sideX = i == 0 ? xMin - 144 : xMax + 144;
			float rotation = i == 0 ? 90f : -90f;
			for (int y = yMin; y <= yMax; y += tileSize) {
				CreateEnvironmentPiece(environment, "TileBorder_Inner_Side", sideX, y, rotation);
			}
		}
		
		// create the top and bottom
		for (int i = 0; i < 2; ++i) {
			int sideY = i == 0 ? yMin - 144 : yMax + 144;
			float rotation = i == 0 ? 180f : 0f;
			for (int x = xMin; x <= xMax; x += tileSize) {
				CreateEnvironmentPiece(environment, "TileBorder_Inner_Side", x, sideY, rotation);
			}
		}
		
		// create outer sides
		for (int i = 0; i < 2; ++i) {
			int sideX = i == 0 ? xMin - 144 - 96 : xMax + 144 + 96;
			for (int y = yMin; y <= yMax; y += tileSize) {
				CreateEnvironmentPiece(environment, "TileBorder_Outer_Side", sideX, y);
			}
		}
		
		// create outer bottom
		for (int x = xMin; x <= xMax; x += tileSize) {
			CreateEnvironmentPiece(environment, "TileBorder_Outer_Bottom", x, yMin - 144 - 96);
		}
		
		// create outer top
		for (int x = xMin - tileSize; x <= xMax + tileSize; x += tileSize) {
			CreateEnvironmentPiece(environment, "TileBorder_Outer_Top", x, yMax + 144 + 144);
		}
		
		// create top wall
		for (int x = xMin - tileSize / 2; x <= xMax + tileSize; x += tileSize * 2) {
			CreateEnvironmentPiece(environment, "TileBorder_Wall", x, yMax + 144 + 144 + tileSize + 48);
		}
		
		// create bottom wall
		for (int x = xMin - tileSize / 2; x <= xMax + tileSize; x += tileSize * 2) {
			CreateEnvironmentPiece(environment, "TileBorder_Cliff_Bottom", x, yMin - 144 - 144 - 144);
		}
		
		// create inner corners
		CreateEnvironmentPiece(environment, "TileBorder_Inner_Corner", xMin - 144, yMin - 144, 180);
		CreateEnvironmentPiece(environment, "TileBorder_Inner_Corner", xMax + 144, yMin - 144, -90);
		CreateEnvironmentPiece(environment, "TileBorder_Inner_Corner", xMax + 144, yMax + 144, 0);
		CreateEnvironmentPiece(environment, "TileBorder_Inner_Corner", xMin - 144, yMax + 144, 90);

		// create outer corners
		CreateEnvironmentPiece(environment, "TileBorder_Outer_Corner", xMin - 144 - 96, yMin - 144);
		CreateEnvironmentPiece(environment, "TileBorder_Outer_Corner", xMin - 144 - 96, yMax + 144);
		CreateEnvironmentPiece(environment, "TileBorder_Outer_Corner", xMax + 144 + 96, yMin - 144);
		CreateEnvironmentPiece(environment, "TileBorder_Outer_Corner", xMax + 144 + 96, yMax + 144);
		CreateEnvironmentPiece(environment, "TileBorder_Outer_Corner", xMin - 144 - 96, yMin - 144 - 96);
		CreateEnvironmentPiece(environment, "TileBorder_Outer_Corner", xMax + 144 + 96, yMin - 144 - 96);
		CreateEnvironmentPiece(environment, "TileBorder_Outer_Corner", xMin - 144, yMin - 144 - 96);
		CreateEnvironmentPiece(environment, "TileBorder_Outer_Corner", xMax + 144, yMin - 144 - 96);
		
		
		// create cliffs on both sides
		for (int i = 0; i < 2; ++i) {
			int cliffX = i == 0 ? xMin - 144 - 144 - 48 : xMax + 144 + 144 + 48;
			float scaleX = (i == 0) ? -1 : 1;
			for (int y = yMin + 96; y <= yMax + 96; y += tileSize * 2) {
				CreateEnvironmentPiece(environment, "TileBorder_Cliff_Side_Middle", cliffX, y, 0, scaleX);
			}
		}
		
		// create cliffs on top and bottom
		CreateEnvironmentPiece(environment, "TileBorder_Cliff_Side_Top", xMax + 144 + 144 + 48, yMax + tileSize * 2 + 96);
		CreateEnvironmentPiece(environment, "TileBorder_Cliff_Side_Top", xMin - 144 - 144 - 48, yMax + tileSize * 2 + 96, 0, -1);
		CreateEnvironmentPiece(environment, "TileBorder_Cliff_Side_Bottom", xMax + 144 + 144 + 48, yMin - tileSize * 2 + 48);
		CreateEnvironmentPiece(environment, "TileBorder_Cliff_Side_Bottom", xMin - 144 - 144 - 48, yMin - tileSize * 2 + 48, 0, -1);
		
		// Background scenery is mirrored on the left by x scale -1 and spans four tiles beyond the
		// floor at top and bottom.
		for (int i = 0; i < 2; ++i) {
			int sceneryX = i == 0 ? xMax + 288 + 504 : xMin - 288 - 504;
			float scaleX = (i == 0) ? 1 : -1;
			for (int y = yMin - tileSize * 4; y <= yMax + tileSize * 4; y += tileSize * 2) {
				CreateEnvironmentPiece(environment, "TileBorder_Background", sceneryX, y, 0, scaleX, "Background");
			}
		}
	}
	
	/// <summary>
	/// Chapters 1 and 4 use the "_Blue" variant of every piece, matching the tile recolouring in
	/// SetupLevelSpecificArt; the sprite comes from EMPlatformSpecificDataManager.
	/// </summary>
	SpriteRenderer CreateEnvironmentPiece(GameObject parent, string image, int x, int y, float rotation = 0f, float scaleX = 1, string layer = "Environment") {
		if (ChapterNumber() == 1 || ChapterNumber() == 4)
		{
			image += "_Blue";
		}
		GameObject piece = new GameObject();
		SpriteRenderer renderer = piece.AddComponent<SpriteRenderer>();
		renderer.sortingLayerName = layer;
		renderer.transform.parent = parent.transform;
		renderer.sprite = EMPlatformSpecificDataManager.instance.SpriteWithName(image);
		renderer.transform.position = new Vector3(x, y, 0);
		renderer.transform.localRotation = Quaternion.Euler(0, 0, rotation);
		renderer.transform.localScale = new Vector3(scaleX, 1, 1);
		return renderer;
	}
	
	public bool AnyKeyRobotsBumped() {
		for (int i = 0; i < mKeyRobots.Count; i++) {
			if (mKeyRobots[i].hasBumped) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// True once the menu is shown or before any finish animation starts; false during the heart
	/// and flash chain.
	/// </summary>
	public bool AreDialogsSafe() {
		if (mLevelCompleteShown)
		{
			return true;
		}
		if (mAnimatingForLevelFinish)
		{
			return false;
		}
		if (mHeartAnimationShown)
		{
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Makes a robot leave by elevator: only the robot's z changes at first, then robot and
	/// elevator sink two tiles together. Here extraData is robot then elevator, the reverse of the
	/// introduction's order.
	/// </summary>
	public void AnimateElevatorLeaving(GameObject teleporter, GameObject robot) {
		GameObject elevator = teleporter.GetComponent<Teleporter>().elevator;
		robot.SetActive(true);
		elevator.SetActive(true);
		
		// robot behind teleporter
		Vector3 offset = new Vector3(0, -1, 0) * TileData.tileSize * 2;
		offset.z = teleporter.transform.position.z + 1.0f;
		robot.transform.localPosition += new Vector3(0, 0, offset.z);
		SoundManager.mainSoundManager.PostEvent("playElevator");
		offset.z = 0;
		TweenPosition tweenElevator = TweenPosition.Begin(elevator, 1.0f, elevator.transform.localPosition + offset);
		tweenElevator.ignoreTimeScale = false;
		TweenPosition tweenRobot = TweenPosition.Begin(robot, 1.0f, robot.transform.localPosition + offset);
		tweenRobot.ignoreTimeScale = false;
		
		EMTweenBatch batch = gameObject.AddComponent<EMTweenBatch>();
		batch.extraData = new object[]{robot,elevator};
		batch.AddTween(tweenElevator);
		batch.AddTween(tweenRobot);
		batch.tweenBatchFinished += OnElevatorMovedDownForLeaving;
	}
	
	// only animate the elevator moving up
	void OnElevatorMovedDownForLeaving(EMTweenBatch batch)
	{
		// Only the elevator is raised again, so the robot stays two tiles down, behind the
		// teleporter.
		object[] data = (object[])batch.extraData;
		GameObject elevator = (GameObject)data[1];
	
		// move the elevator back up
		Vector3 offset = new Vector3(0, 1, 0) * TileData.tileSize * 2;
		TweenPosition.Begin(elevator, 1.0f, elevator.transform.localPosition + offset);		
	}
}
