/*
 * Moves one robot across a tile grid in discrete steps. The public Try methods start falls,
 * magnetization and moves. Update interpolates each move or fall until MovementFinished applies
 * the landing tile's effects. Tiles and entities are found by scanning the "ManipulatableTiles",
 * "FloorTiles" and "Entities" scene objects for a position within 0.1, and tile behaviour is
 * chosen from GameObject name endings. Direction is kept in mDirection and is changed by arrows,
 * switches, rotators, conveyors and cinematic programs. Magnetization runs as a chain of Invoke
 * and tween callbacks before the robot drives toward a metal target, and Reset restores the spawn
 * state.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Per-robot state lives in private fields, and the tile caches must be cleared whenever position
/// or direction changes.
/// </summary>
public class Robot : MonoBehaviour {
	/// <summary>
	/// Each value maps to a clip base name in UpdateAnimationState, and Walk is the fallback branch
	/// there.
	/// </summary>
	public enum RobotAnimation
	{
		Idle,
		Walk,
		Bump,
		Sleep,
		StartUp,
		Lament,
		Celebrate,
		Fall,
		MagnetSpawn,
		MagnetPull,
		MagnetDrive,
		Electrocute,
		Capture
	}
	
	/// <summary>
	/// Color decides which animations play, which achievements unlock, whether hearts are collected
	/// (Black and White only) and whether the crossing check against keyRobots runs (Red only).
	/// </summary>
	public enum RobotColor
	{
		White,
		Black,
		Gray,
		Red
	}
	
	/// <summary>
	/// Any value other than None makes every animation supported and overrides the color letter
	/// used in clip names.
	/// </summary>
	public enum RobotSubColor
	{
		None,
		Blue,
		Orange,
		White
	}
	
	/// <summary>
	/// Restored into mDirection by Reset and overwritten by Snapshot, so it holds the direction a
	/// replay starts with.
	/// </summary>
	public Vector2 initialDirection;
	public RobotColor color;
	public RobotSubColor subColor;
	
	public GameObject magnet;
	/// <summary>
	/// Indexed by facing in CreateTractor: 0 south, 1 west, 2 east, 3 north, so at least four
	/// entries are needed.
	/// </summary>
	public GameObject[] tractorFXPrefabs;
	/// <summary>
	/// Uses the same four-way index layout as tractorFXPrefabs, chosen in
	/// PlayMagnetizationAnimation.
	/// </summary>
	public GameObject[] magnetieFXPrefabs;
	private bool mStarted = false;
	
	public bool started {
		get { return mStarted; }
		set { mStarted = value; }
	}
	
	/// <summary>
	/// The move is a linear interpolation from mStartMove to mEndMove, driven by mMoveProgress from
	/// 0 to 1.
	/// </summary>
	private bool mIsMoving = false;
	private Vector3 mStartMove;
	private Vector3 mEndMove;
	private float mMoveProgress;
	private Vector2 mDirection;
	
	/// <summary>
	/// A fall uses the same interpolation scheme as a move, but over its own start, end and
	/// progress values.
	/// </summary>
	private bool mIsFalling = false;
	private Vector3 mStartFall;
	private Vector3 mEndFall;
	private float mFallProgress;
	
	//magnetization
	private bool mIsMagnetized = false;
	public bool isMagnetized {
		// Also true during a failing attempt, so other robots treat this one as magnetized in
		// WillRobotCrossThisRobot.
		get { return mIsMagnetized || mIsFailingMagnetization; }
	}
	public bool isFalling {
		get { return mIsFalling; }
	}
	/// <summary>
	/// Set when the robot stands on a magnet tile with no metal in line. It blocks ShouldMove until
	/// OnReturnMagnetFinished clears it.
	/// </summary>
	private bool mIsFailingMagnetization = false;
	
	/// <summary>
	/// A blocked standard action sets mPossibleBump. Any move, or a non-bumping animation, sets
	/// mImpossibleBump. LateUpdate resolves both and clears them every frame.
	/// </summary>
	private bool mHasBumped = false;
	private bool mPossibleBump = false;
	private bool mImpossibleBump = false;
	
	private bool mHasBeenDisabled = false;
	public bool hasBeenShocked {
		get { return mHasBeenShocked; }
	}
	private bool mHasBeenShocked = false;
	
	public bool hasBeenDisabled {
		get { return mHasBeenDisabled; }
		set { mHasBeenDisabled = value; }
	}
	
	public bool isMoving {
		get { return mIsMoving; }
	}
	public bool hasBeenCaptured {
		// Stays true once Capture has added any robot, even if those robots later become invalid.
		// Only Reset empties the list.
		get { return mCapturingRobots.Count > 0; }
	}
	public bool lamentReplacesCelebration {
		get { return mLamentReplacesCelebration; }
		set { mLamentReplacesCelebration = value; }
	}
	private List<Robot> mCapturingRobots = new List<Robot>();
	
	
	private Vector3 mStartPosition;
	/// <summary>
	/// These caches are filled lazily by CurrentTile and NextTile and nulled each time position or
	/// direction may have changed.
	/// </summary>
	private Transform mCurrentTile;
	private Transform mNextTile;
	
	/// <summary>
	/// The getter reports whether the Bump clip is current, while the setter writes mHasBumped,
	/// which stops further bumps being queued.
	/// </summary>
	public bool hasBumped {
		get { return mCurrentAnimation == RobotAnimation.Bump; }
		set { mHasBumped = value; }
	}
	private RobotAnimation mCurrentAnimation;
	public RobotAnimation currentAnimation {
		get { return mCurrentAnimation; }	
	}
	
	private int mArrowsSteppedOn = 0;
	private int mSwitchesSteppedOn = 0;
	/// <summary>
	/// A random delay counted down only while Idle, during which the animator is almost paused.
	/// </summary>
	private float mIdleWaitTime;
	private SimFlowController mSimFlowController;
	
	void Start() {
		// GameObject.Find returns null when no object has that name, and GetComponent then throws
		// here, so a "Level" object with a SimFlowController is required.
		mSimFlowController = GameObject.Find("Level").GetComponent<SimFlowController>();
		mDirection = this.initialDirection;
		mStartPosition = gameObject.transform.position;
		// Passing null skips all tile effects and only clears the next-tile cache for the new
		// direction.
		FaceTile(null);
		UpdateAnimationState(RobotAnimation.Idle);		
	}
	
	/// <summary>
	/// Used to turn the robot from outside. Idle is replayed so the clip and horizontal mirroring
	/// match the new facing.
	/// </summary>
	public void ChangeDirection(Vector2 direction) {
		mDirection = direction;
		FaceTile(null);
		UpdateAnimationState(RobotAnimation.Idle);		
	}
	
	void Update() {
		// These visual updates run before the started check, so animator speed, tractor FX and
		// pull sound keep tracking state while the simulation is paused.
		UpdateAnimationSpeed();
		UpdateTractor();
		UpdateMagnetPullSFX();
		if(!mStarted) {
			return;
		}
		
		AdvanceCurrentAction();
	}
	
	void UpdateAnimationSpeed() {
		// The stored multiplier is clamped to at least 2, so a missing key (0) or a value of 1
		// gives 2, while 3 stays 3.
		float speedMultiplier = Mathf.Max (2f, PlayerPrefs.GetFloat("speedMultiplier"));
		
		if(mCurrentAnimation == RobotAnimation.Idle) {
			speedMultiplier = 1f;
			// A tiny speed rather than 0 holds the idle pose while the random wait runs out.
			if(mIdleWaitTime > 0) {
				mIdleWaitTime -= Time.deltaTime;
				speedMultiplier = 0.0001f;
			}
		}
		else if(mCurrentAnimation == RobotAnimation.Celebrate
		    || mCurrentAnimation == RobotAnimation.Lament
		    || mCurrentAnimation == RobotAnimation.Bump
		    || mCurrentAnimation == RobotAnimation.Capture) {
			speedMultiplier = 1f;
		}
		else if(mCurrentAnimation == RobotAnimation.Electrocute) {
			speedMultiplier = 2f;
		}
		
		// One falling or magnetized robot freezes the animators of all others, so its action plays
		// out alone.
		if(mSimFlowController.AreAnyRobotsFalling() && !mIsFalling) {
			speedMultiplier = 0f;
		}
		if(mSimFlowController.AreAnyRobotsMagnetized() && !mIsMagnetized) {
			speedMultiplier = 0f;
		}
		
		var anim = transform.GetChild(0).GetComponent<Animator>();
		
		// Writing the speed only when it changes avoids resetting the animator every frame.
		if(!Mathf.Approximately(speedMultiplier, anim.speed)) {
			anim.speed = speedMultiplier;
		}
	}
	
	/// <summary>
	/// Inactive robots are skipped. A move and a fall can both advance in the same frame.
	/// </summary>
	public void AdvanceCurrentAction() {
		if(!gameObject.activeSelf) {
			return;
		}
	
		if(mIsMoving) {
			AdvanceMovement();
		}
		if(mIsFalling) {
			AdvanceFalling();
		}
	}
	
	/// <summary>
	/// Only the moving flag is cleared. The position stays wherever the interpolation left it.
	/// </summary>
	public void CancelCurrentAction() {
		mIsMoving = false;
	}
	
	/// <summary>
	/// Checked separately from movement, so a robot ending on a hole starts falling before any new
	/// move is considered.
	/// </summary>
	public void TryToFall() {
		if(!gameObject.activeSelf || mHasBeenDisabled || mIsFalling || mFrozenForCinematic) {
			return;
		}
		
		if(ShouldFall()) {
			StartFalling();
		}
	}
	
	public void TryToTakeNextBlockingAction() {
		if(!gameObject.activeSelf || mHasBeenDisabled || mIsFalling || mFrozenForCinematic) {
			return;
		}
		
		// A result of 2 means metal was found in line. A result of 1 means the magnet is fired but
		// will fail, which ends with the robot disabled in OnReturnMagnetFinished.
		int magnetizeResult = ShouldMagnetize();
		if(magnetizeResult == 2) {
			StartMagnetization();
		}
		else if(magnetizeResult == 1) {
			mIsFailingMagnetization = true;
			StartMagnetization();	
		}
	}
	
	/// <summary>
	/// Returns true only when a move was started. keyRobots matters only for Red robots, through
	/// ShouldMove.
	/// </summary>
	public bool TryToTakeNextStandardAction(List<Robot> keyRobots = null) {
		if(!gameObject.activeSelf || mHasBeenDisabled || mIsFalling || mFrozenForCinematic) {
			return false;
		}
		
		if(mIsMoving) {
			return false;
		}
		
		if(ShouldMove(true, keyRobots)) {
			// Glass is cracked or broken on the tile being left, so CheckGlass must run before the
			// position starts changing.
			CheckGlass();
			StartMovement();
			// A move this frame rules out a bump in LateUpdate.
			mImpossibleBump = true;
		}
		else {
			// Only a robot shown walking or bumping can queue a bump. Idle, sleeping, effect and
			// magnet states mark the bump impossible, and mHasBumped stops a repeat.
			if(mCurrentAnimation == RobotAnimation.Sleep
			   || mCurrentAnimation == RobotAnimation.StartUp
			   || mCurrentAnimation == RobotAnimation.Lament
			   || mCurrentAnimation == RobotAnimation.Celebrate
			   || mCurrentAnimation == RobotAnimation.Fall
			   || mCurrentAnimation == RobotAnimation.MagnetDrive
			   || mCurrentAnimation == RobotAnimation.MagnetPull
			   || mCurrentAnimation == RobotAnimation.MagnetSpawn
			   || mCurrentAnimation == RobotAnimation.Idle
			   || mCurrentAnimation == RobotAnimation.Electrocute
			   || mCurrentAnimation == RobotAnimation.Capture) {
				mImpossibleBump = true;
			}
			else if(!mHasBumped) {
				mPossibleBump = true;
			}
			return false;
		}
		
		return true;
	}
	
	void LateUpdate() {
		// LateUpdate runs after every Update in the frame, so a bump plays only if no call this
		// frame set mImpossibleBump. Robots that do not support Bump fall back to Idle.
		if(mPossibleBump && !mImpossibleBump) {
			mHasBumped = true;
			RobotAnimation animToUse = SupportsAnimation(RobotAnimation.Bump) ? RobotAnimation.Bump : RobotAnimation.Idle;
			
			UpdateAnimationState(animToUse);
		}
		mPossibleBump = false;
		mImpossibleBump = false;
	}
	
	/// <summary>
	/// Keeps a magnetized robot driving after each step. mIsFiringMagnet holds it still while the
	/// magnet is still in flight.
	/// </summary>
	public void ContinueMagnetization() {
		if(mIsMagnetized && ShouldMove(true)
		   && !mIsFiringMagnet) {
			TryToTakeNextStandardAction();
		}
	}
	
	/// <summary>
	/// Reports whether a moving robot near this one will swap places with it or land on this
	/// robot's next tile. For example, with tile size s, this robot at x=0 facing right and the
	/// other at x=s heading to x=0: differenceX is s and otherDiffX is -s, so the signs differ and
	/// it returns true.
	/// </summary>
	private bool WillRobotCrossThisRobot(Robot other) {
		if(mIsMagnetized || other.isMagnetized) {
			return false;
		}
		
		//first, check if the robot is moving
		if(!other.isMoving) {
			return false;
		}
		//next, the robot must initially be near us
		bool isRobotXNearUs = Mathf.Abs(other.transform.position.x - transform.position.x) < TileData.tileSize + 1f;
		bool isRobotYNearUs = Mathf.Abs(other.transform.position.y - transform.position.y) < TileData.tileSize + 1f;
		if(!isRobotXNearUs || !isRobotYNearUs) {
			return false;
		}
		
		Transform nextTile = NextTile();
		Vector3 otherIntendedPosition = other.IntendedPosition();
		//next, its target must be near our next tile
		bool isTargetXNearNextTile = Mathf.Abs(otherIntendedPosition.x - nextTile.position.x) < TileData.tileSize + 1f;
		bool isTargetYNearNextTile = Mathf.Abs(otherIntendedPosition.y - nextTile.position.y) < TileData.tileSize + 1f;
		if(!isTargetXNearNextTile || !isTargetYNearNextTile) {
			return false;
		}
		
		//which axis does the next position come in line with our target?
		//calculate the distance from our target position
		float differenceX = other.transform.position.x - transform.position.x;
		float differenceY = other.transform.position.y - transform.position.y;
			
		float otherDiffX = otherIntendedPosition.x - nextTile.position.x;
		float otherDiffY = otherIntendedPosition.y - nextTile.position.y;

		// Offsets under 0.1 are ignored, so a robot aligned on an axis is never counted as
		// crossing on it.
		if(Mathf.Abs (differenceX) > 0.1f && Mathf.Abs(otherDiffX) > 0.1f && Mathf.Sign(differenceX) != Mathf.Sign(otherDiffX)) {
			return true;
		}
		
		if(Mathf.Abs (differenceY) > 0.1f && Mathf.Abs(otherDiffY) > 0.1f && Mathf.Sign(differenceY) != Mathf.Sign(otherDiffY)) {
			return true;
		}


		//last, can't occupy the same space when these assertions are true
		
		if(Mathf.Abs (nextTile.position.x - otherIntendedPosition.x) < 0.1f) {
			if(Mathf.Abs(nextTile.position.y - otherIntendedPosition.y) < 0.1f) {
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// The checks run in a fixed order: busy, off-map, end of cinematic, crossing robots, entity
	/// ahead, stop tile. With allowPush false it only tests and starts nothing, which
	/// ShouldMagnetize relies on.
	/// </summary>
	private bool ShouldMove(bool allowPush = true, List<Robot> keyRobots = null) {
		//currently doing something else
		if(mIsFalling || mIsMoving || mIsFailingMagnetization) {
			return false;
		}
		
		Transform currentTile = CurrentTile();
		//off the map
		
		if(currentTile == null) {
			return false;
		}
					
		Transform nextTile = NextTile();
		//next tile out of bounds
		
		if(nextTile == null) {
			return false;
		}
		
		//at the end of a cinematic program
		if(cinematicMovement != null && mCinematicMovementProgress >= cinematicMovement.Length) {
			return false;
		}
		
		// Hearts never block, so when one is found, the search is repeated excluding it to see
		// whether something else shares that tile.
		Transform entity = EntityAtPosition(NextTilePosition());
		if(entity != null && entity.gameObject.name.Contains("heart")) {
			entity = EntityAtPosition(NextTilePosition(), entity.gameObject);
		}
		
		// A Red robot that would cross a key robot waits, and mDisableBump suppresses the bump
		// until Reset or the disableBump setter clears it.
		if(color == Robot.RobotColor.Red && keyRobots != null) {
			for(int i=0; i<keyRobots.Count; i++) {
				if(WillRobotCrossThisRobot(keyRobots[i])) {
					mDisableBump = true;
					return false;
				}
			}
		}
		
		//check if there's another entity in the way that would cancel out a push
		if(entity != null && !entity.gameObject.name.Contains("heart") && !entity.gameObject.name.Contains("Magnet")) {
			
			Pushable pushable = entity.GetComponent<Pushable>();
			if(pushable != null) {
				// A magnetized robot returns true without pushing.
				if(mIsMagnetized) {
					return true;	
				}
				
				// A push needs an on-map tile two steps ahead that holds nothing but hearts.
				Vector3 pos = NextTilePosition(2);
			
				//popped off the map
				var nextTile2 = TileAtPosition(pos);
				var entity2 = EntityAtPosition(pos);
				//there's another entity that's too close
				if(nextTile2 == null || (entity2 != null && !entity2.gameObject.name.Contains("heart"))) {
					return false;
				}
				
				// The pushable starts moving here, before the robot itself starts, which is why
				// callers must pass allowPush false when only testing.
				if(allowPush) {
					pushable.StartMovement(pos);
				}
				return true;
				
			}
			else {
				//blocked by something
				return false;
			}
			
		}
		
		// A stop tile under the robot holds it unless magnetized.
		if(!mIsMagnetized && currentTile.gameObject.name.EndsWith("stop")) {
			return false;	
		}
		
		
		return true;
	}
	
	/// <summary>
	/// Magnetized robots pass over holes without falling.
	/// </summary>
	private bool ShouldFall() {
		if(mIsMagnetized) {
			return false;
		}
		
		var tile = CurrentTile();
		if(tile != null && tile.name.EndsWith("hole")) {
			return true;
		}
		
	
		return false;
	}
	
	/// <summary>
	/// Returns 0 when no magnetization should happen, 1 when the robot is on a magnet tile but no
	/// metal is in line, and 2 when metal was found. The float.MaxValue x value is the not-found
	/// marker from PositionForMagnetizingObstacle.
	/// </summary>
	private int ShouldMagnetize() {
		if(!ShouldMove(false)) {
			return 0;
		}
		
		var tile = CurrentTile();
		
		if(tile != null && tile.name.EndsWith("magnet")) {
			if(Mathf.Approximately(PositionForMagnetizingObstacle().x, float.MaxValue)) {
				return 1;	
			}
			
			return 2;
		}
		
		return 0;
	}
	
	/// <summary>
	/// Manipulatable tiles are searched first, so a placed tile takes precedence over the floor
	/// beneath it.
	/// </summary>
	public static Transform TileAtPosition(Vector3 position) {
		var result = TileAtPosition(position, GameObject.Find("ManipulatableTiles").transform, true);
		if(result != null) {
			return result;	
		}
		
		result = TileAtPosition(position, GameObject.Find("FloorTiles").transform, false);
		return result;
	}
	
	/// <summary>
	/// A multi-tile object covers widthInTiles by heightInTiles cells, extending in +x and +y from
	/// its own position. For example, a 2x2 object at (0,0) with tile size s matches (0,0), (s,0),
	/// (0,s) and (s,s). Matches use a 0.1 tolerance, and the first child in order wins.
	/// </summary>
	public static Transform TileAtPosition(Vector3 position, Transform container, bool containerHasMultiTileObjects) {
		for(int i=0; i<container.childCount; i++) {
			
			var child = container.GetChild(i);
			if(!child.gameObject.activeSelf) {
				continue;	
			}
			
			MultiTileObject multi = null;
			if(containerHasMultiTileObjects) {
				float distance = EMMath.Distance2D(position, child.position);
				
				// Children anchored more than three tile sizes away are skipped before their cells
				// are checked.
				if(distance > TileData.tileSize * 3f) {
					continue;	
				}
				
				multi = child.GetComponent("MultiTileObject") as MultiTileObject;
			}
			
			var widthInTiles = (multi == null ? 1 : multi.widthInTiles);
			var heightInTiles = (multi == null ? 1 : multi.heightInTiles);
			
			for(int x=0; x<widthInTiles; x++) {
				for(int y=0; y<heightInTiles; y++)
				{
					if(Mathf.Abs(position.x - (child.position.x + x * TileSize())) < 0.1) {
						if(Mathf.Abs(position.y - (child.position.y + y * TileSize())) < 0.1) {
							return child;
						}
					}
					
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Excludes this robot itself.
	/// </summary>
	private Transform EntityAtPosition(Vector3 position) {
		return EntityAtPosition(position, gameObject);
	}
	
	/// <summary>
	/// Inactive children and the exception are skipped. Robots and pushables are compared by
	/// IntendedPosition, so a tile something is moving into already counts as occupied. Falling or
	/// disabled robots are ignored unless shocked, so shocked robots stay as obstacles.
	/// </summary>
	public static Transform EntityAtPosition(Vector3 position, GameObject exception) {
		var parent = GameObject.Find("Entities");
		foreach(Transform child in parent.transform) {
			if(!child.gameObject.activeSelf) {
				continue;	
			}
			
			if(child.gameObject == exception) {
				continue;
			}
			
			var entityPosition = child.position;
		
			//if the roboto is falling or disabled, ignore it
			Robot robot = child.GetComponent<Robot>();
			if(robot != null) {
				if(!robot.hasBeenShocked && (robot.isFalling || robot.hasBeenDisabled)) {
					continue;	
				}
				
				entityPosition = robot.IntendedPosition();
			}
			
			Pushable pushable = child.GetComponent<Pushable>();
			if(pushable != null) {
				entityPosition = pushable.IntendedPosition();	
			}
			
			
			if(Mathf.Abs(position.x - entityPosition.x) < 0.1
			   && Mathf.Abs(position.y - entityPosition.y) < 0.1) {
				return child;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns the entity only when the first entity found at that position is a heart.
	/// </summary>
	private Transform HeartAtPosition(Vector3 position) {
		Transform result = EntityAtPosition(position);
		if(result != null && result.gameObject.name.Contains("heart")) {
			return result;
		}
		
		return null;
	}
	
	/// <summary>
	/// A null argument leaves that axis unchanged. Angles are read back through eulerAngles and
	/// rebuilt with Quaternion.Euler.
	/// </summary>
	private void ChangeLocalRotation(Transform transform, float? rx, float? ry, float? rz) {
		var lrotation = transform.localRotation;
		var rotationVector = lrotation.eulerAngles;
		
		if(rx.HasValue) {
			rotationVector.x = rx.Value;	
		}
		
		if(ry.HasValue) {
			rotationVector.y = ry.Value;	
		}
		
		if(rz.HasValue) {
			rotationVector.z = rz.Value;	
		}
		
		transform.localRotation = Quaternion.Euler(rotationVector);
		
	}
	
	/// <summary>
	/// A null argument leaves that scale component unchanged.
	/// </summary>
	private void ChangeLocalScale(Transform transform, float? sx, float? sy, float? sz) {
		var lscale = transform.localScale;
		
		if(sx.HasValue) {
			lscale.x = sx.Value;	
		}
		
		if(sy.HasValue) {
			lscale.y = sy.Value;	
		}
		
		if(sz.HasValue) {
			lscale.z = sz.Value;	
		}
		
		transform.localScale = lscale;
	}
	
	/// <summary>
	/// Applies the landed tile's effects to the heading, in this order: arrow, then switch, then
	/// rotator, then snapping feedback. A later rule overrides an earlier one, and a rotator turns
	/// whatever direction came before it. The next-tile cache is always cleared at the end.
	/// </summary>
	private void FaceTile(GameObject tile) {
		
		if(tile != null) {
			bool changedDirection = false;
			
			if(tile.name.EndsWith("left") || tile.name.EndsWith("left1") || tile.name.EndsWith("left2")) {
				mDirection = new Vector2(-1f, 0f);
				changedDirection = true;
			}
			else if(tile.name.EndsWith("right") || tile.name.EndsWith("right1") || tile.name.EndsWith("right2")) {
				mDirection = new Vector2(1f, 0f);
				changedDirection = true;
			}
			else if(tile.name.EndsWith("up") || tile.name.EndsWith("up1") || tile.name.EndsWith("up2")) {
				mDirection = new Vector2(0f, 1f);
				changedDirection = true;
			}
			else if(tile.name.EndsWith("down") || tile.name.EndsWith("down1") || tile.name.EndsWith("down2")) {
				mDirection = new Vector2(0f, -1f);
				changedDirection = true;
			}
			
			if(changedDirection) {
				SoundManager.mainSoundManager.PostEvent("playArrowWalkover");	
			}
			
			// Only Black and White robots count arrows. The tenth arrow unlocks the achievement,
			// and the count resets only in Reset.
			if(changedDirection) {
				if(color == RobotColor.Black || color == RobotColor.White) {
					mArrowsSteppedOn++;
					if(mArrowsSteppedOn == 10) {	
						EMGame.mainGame.GetComponent<GameData>().playerProgression.UnlockAchievement(AchievementInfo.Achievement.Arrowed);
					}
					
					MultiTileObject multiTile = tile.GetComponent<MultiTileObject>();
					// Stepping on a 2x2 arrow unlocks its own achievement.
					if(multiTile != null && multiTile.widthInTiles == 2 && multiTile.heightInTiles == 2) {
						EMGame.mainGame.GetComponent<GameData>().playerProgression.UnlockAchievement(AchievementInfo.Achievement.LovingLarge);
					}
				}
			}
			
			
			bool movedSwitch = false;
			
			// A switch name ending in "1" sends the robot one way and one ending in "2" the other.
			// The name is then flipped so the next visitor takes the other branch. For example,
			// "switch_dl" ending in "1" sends the robot down and becomes "2", with its sprites
			// rotated 90 degrees and y-mirrored. The next visit sends it left.
			if(tile.name.Contains("switch_dl")) {
				if(tile.name.EndsWith("1")) {
					mDirection = new Vector2(0f, -1f);
				}
				else {
					mDirection = new Vector2(-1f, 0f);
				}
				tile.name = tile.name.EndsWith("1") ? tile.name.Replace("1", "2") : tile.name.Replace("2", "1");
				
				var snappingComponent = tile.GetComponent<SnappingTile>();
				if(tile.name.EndsWith("2")) {
					ChangeLocalRotation(snappingComponent.snappingSpriteActive, null, null, 90f);
					ChangeLocalRotation(snappingComponent.snappingSpriteInactive, null, null, 90f);
					ChangeLocalScale(snappingComponent.snappingSpriteActive, null, -1f, null);
					ChangeLocalScale(snappingComponent.snappingSpriteInactive, null, -1f, null);
				}
				else {
					ChangeLocalRotation(snappingComponent.snappingSpriteActive, null, null, 0f);
					ChangeLocalRotation(snappingComponent.snappingSpriteInactive, null, null, 0f);
					ChangeLocalScale(snappingComponent.snappingSpriteActive, null, 1f, null);
					ChangeLocalScale(snappingComponent.snappingSpriteInactive, null, 1f, null);
				}
				
				
				mSwitchesSteppedOn++;
				movedSwitch = true;
			}
			else if(tile.name.Contains("switch_dr")) {
				if(tile.name.EndsWith("1")) {
					mDirection = new Vector2(0f, -1f);
				}
				else {
					mDirection = new Vector2(1f, 0f);
				}
				tile.name = tile.name.EndsWith("1") ? tile.name.Replace("1", "2") : tile.name.Replace("2", "1");
				var snappingComponent = tile.GetComponent<SnappingTile>();
				if(tile.name.EndsWith("2")) {
					ChangeLocalRotation(snappingComponent.snappingSpriteActive, null, null, 90f);
					ChangeLocalRotation(snappingComponent.snappingSpriteInactive, null, null, 90f);
					ChangeLocalScale(snappingComponent.snappingSpriteActive, 1f, null, null);
					ChangeLocalScale(snappingComponent.snappingSpriteInactive, 1f, null, null);
				}
				else {
					ChangeLocalRotation(snappingComponent.snappingSpriteActive, null, null, 0f);
					ChangeLocalRotation(snappingComponent.snappingSpriteInactive, null, null, 0f);
					ChangeLocalScale(snappingComponent.snappingSpriteActive, -1f, null, null);
					ChangeLocalScale(snappingComponent.snappingSpriteInactive, -1f, null, null);
				}
				
				mSwitchesSteppedOn++;
				movedSwitch = true;
			}
			else if(tile.name.Contains("switch_ul")) {
				if(tile.name.EndsWith("1")) {
					mDirection = new Vector2(0f, 1f);
				}
				else {
					mDirection = new Vector2(-1f, 0f);
				}
				tile.name = tile.name.EndsWith("1") ? tile.name.Replace("1", "2") : tile.name.Replace("2", "1");
				var snappingComponent = tile.GetComponent<SnappingTile>();
				if(tile.name.EndsWith("2")) {
					ChangeLocalRotation(snappingComponent.snappingSpriteActive, null, null, 90f);
					ChangeLocalRotation(snappingComponent.snappingSpriteInactive, null, null, 90f);
					ChangeLocalScale(snappingComponent.snappingSpriteActive, -1f, null, null);
					ChangeLocalScale(snappingComponent.snappingSpriteInactive, -1f, null, null);
				}
				else {
					ChangeLocalRotation(snappingComponent.snappingSpriteActive, null, null, 0f);
					ChangeLocalRotation(snappingComponent.snappingSpriteInactive, null, null, 0f);
					ChangeLocalScale(snappingComponent.snappingSpriteActive, 1f, null, null);
					ChangeLocalScale(snappingComponent.snappingSpriteInactive, 1f, null, null);
				}
				
				mSwitchesSteppedOn++;
				movedSwitch = true;
			}
			else if(tile.name.Contains("switch_ur")) {
				if(tile.name.EndsWith("1")) {
					mDirection = new Vector2(0f, 1f);
				}
				else {
					mDirection = new Vector2(1f, 0f);
				}
				tile.name = tile.name.EndsWith("1") ? tile.name.Replace("1", "2") : tile.name.Replace("2", "1");
				var snappingComponent = tile.GetComponent<SnappingTile>();
				if(tile.name.EndsWith("2")) {
					ChangeLocalRotation(snappingComponent.snappingSpriteActive, null, null, -90f);
					ChangeLocalRotation(snappingComponent.snappingSpriteInactive, null, null, -90f);
					ChangeLocalScale(snappingComponent.snappingSpriteActive, 1f, null, null);
					ChangeLocalScale(snappingComponent.snappingSpriteInactive, 1f, null, null);
				}
				else {
					ChangeLocalRotation(snappingComponent.snappingSpriteActive, null, null, 0f);
					ChangeLocalRotation(snappingComponent.snappingSpriteInactive, null, null, 0f);
					ChangeLocalScale(snappingComponent.snappingSpriteActive, -1f, null, null);
					ChangeLocalScale(snappingComponent.snappingSpriteInactive, -1f, null, null);
				}
				
				mSwitchesSteppedOn++;
				movedSwitch = true;
			}
			
			// Checked on every tile, and fires while exactly two switches have been stepped on.
			if(mSwitchesSteppedOn == 2) {
				EMGame.mainGame.GetComponent<GameData>().playerProgression.UnlockAchievement(AchievementInfo.Achievement.SwitchingTracks);
			}
			
			
			// Turns a quarter counterclockwise in a y-up frame: left becomes down, right becomes
			// up, down becomes right and up becomes left.
			if(tile.name.EndsWith("rotateccw")) {
				int visualDirX = Mathf.RoundToInt(mDirection.x);
				int visualDirY = Mathf.RoundToInt(mDirection.y);
				
				if(visualDirX < 0) {
					mDirection = new Vector2(0f, -1f);
				}
				else if(visualDirX > 0) {
					mDirection = new Vector2(0f, 1f);	
				}
				else if(visualDirY < 0) {
					mDirection = new Vector2(1f, 0f);	
				}
				else {
					mDirection = new Vector2(-1f, 0f);	
				}
				
				
				
				EMGame.mainGame.GetComponent<GameData>().playerProgression.UnlockAchievement(AchievementInfo.Achievement.SpinMeRightRoundBaby);
				movedSwitch = true;
			}
			else if(tile.name.EndsWith("rotatecw")) {
				int visualDirX = Mathf.RoundToInt(mDirection.x);
				int visualDirY = Mathf.RoundToInt(mDirection.y);
				
				if(visualDirX < 0) {
					mDirection = new Vector2(0f, 1f);
				}
				else if(visualDirX > 0) {
					mDirection = new Vector2(0f, -1f);	
				}
				else if(visualDirY < 0) {
					mDirection = new Vector2(-1f, 0f);	
				}
				else {
					mDirection = new Vector2(1f, 0f);	
				}
				
				
				
				EMGame.mainGame.GetComponent<GameData>().playerProgression.UnlockAchievement(AchievementInfo.Achievement.SpinMeRightRoundBaby);
				movedSwitch = true;
			}
			
			if(movedSwitch) {
				SoundManager.mainSoundManager.PostEvent("playArrowSwitch");			
			}
			
			// Stop tiles light up for good, while other snapping tiles only pulse.
			var snapper = tile.GetComponent<SnappingTile>();
			if(snapper != null) {
				if(snapper.gameObject.name.Contains("stop")) {
					snapper.ActivatePermanent();
				}
				else {
					snapper.Pulse();
				}
			}
		}
		
		mNextTile = null;
	}
	
	/// <summary>
	/// Bump is refused while disableBump is set or a cinematic program exists. Any sub-color, and
	/// the Black and White colors, support everything. Gray supports only four animations, and Red
	/// supports all but Celebrate and Lament.
	/// </summary>
	private bool SupportsAnimation(RobotAnimation animation) {
		if(animation == RobotAnimation.Bump && mDisableBump) {
			return false;
		}
		if(animation == RobotAnimation.Bump && mCinematicMovement != null) {
			return false;
		}
		
		if(subColor == RobotSubColor.Blue
		   || subColor == RobotSubColor.Orange
		   || subColor == RobotSubColor.White) {
			return true;
			}
		
		
		if(color == RobotColor.Black || color == RobotColor.White) {
			return true;
		}
		
		if(color == RobotColor.Gray) {
			return animation == RobotAnimation.Idle
				|| animation == RobotAnimation.StartUp
				|| animation == RobotAnimation.Walk
				|| animation == RobotAnimation.Sleep;
		}
		
		if(color == RobotColor.Red) {
			return animation != RobotAnimation.Celebrate && animation != RobotAnimation.Lament;
		}
		
		return false;
	}
	
	/// <summary>
	/// An unsupported animation leaves both the clip and mCurrentAnimation unchanged. For example,
	/// Walk facing (1,0) on a Black robot plays "Walk_EastWest_A" with x scale -1. Facing left
	/// gives scale 1, and vertical facings keep the previous scale.
	/// </summary>
	public void UpdateAnimationState(RobotAnimation animation, float idleWaitTimeScale=1f) {
		
		if(!SupportsAnimation(animation)) {
			return;	
		}
		
		var child = transform.GetChild(0);
		var anim = child.GetComponent<Animator>();
		
		string animationToUse = null;
		
		mCurrentAnimation = animation;
		
		if(animation == RobotAnimation.Bump) {
			SoundManager.mainSoundManager.PostEvent("playBumpObject");
			animationToUse = AnimationForDirection("Bump", mDirection);
		}
		else if(animation == RobotAnimation.Idle) {
			ResetIdleWaitTime(idleWaitTimeScale);
			animationToUse = AnimationForDirection("Idle", mDirection);
		}
		else if(animation == RobotAnimation.Sleep) {
			// Sleep, StartUp, Lament, Celebrate, Fall and Electrocute always use the south-facing
			// clip.
			animationToUse = AnimationForDirection("Sleep", new Vector2(0f, -1f));	
		}
		else if(animation == RobotAnimation.StartUp) {
			animationToUse = AnimationForDirection("Startup", new Vector2(0f, -1f));	
		}
		else if(animation == RobotAnimation.Lament) {
			animationToUse = AnimationForDirection("Lament", new Vector2(0f, -1f));	
		}
		else if(animation == RobotAnimation.Celebrate) {
			animationToUse = AnimationForDirection("Celebrate", new Vector2(0f, -1f));	
		}
		else if(animation == RobotAnimation.Fall) {
			animationToUse = AnimationForDirection("Fall", new Vector2(0f, -1f));	
		}
		else if(animation == RobotAnimation.MagnetSpawn) {
			animationToUse = AnimationForDirection("MagnetSpawn", mDirection);	
		}
		else if(animation == RobotAnimation.MagnetPull) {
			animationToUse = AnimationForDirection("MagnetPull", mDirection);	
		}
		else if(animation == RobotAnimation.MagnetDrive) {
			animationToUse = AnimationForDirection("MagnetDrive", mDirection);	
		}
		else if(animation == RobotAnimation.Electrocute) {
			animationToUse = AnimationForDirection("Electrocute", new Vector2(0f, -1f));	
		}
		else if(animation == RobotAnimation.Capture) {
			animationToUse = AnimationForDirection("Capture", mDirection);	
		}
		else {
			animationToUse = AnimationForDirection("Walk", mDirection);
		}
		
		anim.Play(animationToUse);
		
		if(mDirection.x < -0.5f) {
			transform.localScale = new Vector3(1, 1, 1);
		}
		else if(mDirection.x > 0.5f) {
			transform.localScale = new Vector3(-1, 1, 1);
		}
	}
	
	/// <summary>
	/// Any sub-color takes precedence over the base color. The letter becomes the last segment of
	/// every clip name.
	/// </summary>
	private string RobotColorNameForAnimation() {
		
		if(subColor == RobotSubColor.Blue) {
			return "E";
		}
		
		if(subColor == RobotSubColor.Orange) {
			return "C";
		}
		
		if(subColor == RobotSubColor.White) {
			return "B";
		}
	
		if(color == RobotColor.Black) {
			return "A";	
		}
		
		if(color == RobotColor.White) {
			return "B";	
		}
		
		if(color == RobotColor.Gray) {
			return "G";	
		}
		
		if(color == RobotColor.Red) {
			return "S";	
		}
		
		return "C";
	}
	
	/// <summary>
	/// A zero vector, or a zero x with zero y, yields "South". Both horizontal directions share
	/// "EastWest", and the mirroring in UpdateAnimationState tells them apart.
	/// </summary>
	private string RobotDirectionNameForAnimation(Vector2 direction) {
		string directionNameToUse = "South";
		if(Mathf.Approximately(direction.x, 0)) {
			if(direction.y > 0) {
				directionNameToUse = "North";
			}
			else if(direction.y < 0) {
				directionNameToUse = "South";
			} 
		}
		else if(direction.x < 0) { 
			directionNameToUse = "EastWest";
		}
		else if(direction.x > 0) { 
			directionNameToUse = "EastWest";
		}
		
		return directionNameToUse;
	}
	
	private string AnimationForDirection(string animationBase, Vector2 direction) {
		
		string robotColorName = RobotColorNameForAnimation();
		string directionNameToUse = RobotDirectionNameForAnimation(direction);
		
		return animationBase + "_" + directionNameToUse + "_" + robotColorName;
	}
	
	/// <summary>
	/// Builds a name such as "ROBOT_black_left". It returns null when no platform data manager
	/// exists.
	/// </summary>
	private Sprite ImageForDirection(Vector2 direction) {
		string directionToUse = "down";
		string robotType = "white";
		
		if(color == Robot.RobotColor.Black) {
			robotType = "black";
		}
		else if(color == Robot.RobotColor.Gray) {
			robotType = "gray";
		}
		else if(color == Robot.RobotColor.White) {
			robotType = "white";
		}
		else if(color == Robot.RobotColor.Red) {
			robotType = "red";
		}
		
		if(Mathf.Approximately(direction.x, 0)) {
			if(direction.y > 0) {
				directionToUse = "up";
			}
			else if(direction.y < 0) {
				directionToUse = "down";
			} 
		}
		else if(direction.x < 0) { 
			directionToUse = "left";
		}
		else if(direction.x > 0) { 
			directionToUse = "right";
		}
		
		string imageName = "ROBOT_" + robotType + "_" + directionToUse;
		
		if(EMPlatformSpecificDataManager.instance != null) {
			return EMPlatformSpecificDataManager.instance.SpriteWithName(imageName);
		}
		
		return null;
	}
	
	/// <summary>
	/// Progress grows by deltaTime times the speed, so one step takes 1/speed seconds, for example
	/// half a second at speed 2. Min clamps it to 1, and the 0.9999 test then finishes the move.
	/// </summary>
	private void AdvanceMovement() {
		float speedMultiplier = Mathf.Max (2f, PlayerPrefs.GetFloat("speedMultiplier"));
		mMoveProgress = Mathf.Min(1f, mMoveProgress + (Time.deltaTime
				                  * speedMultiplier));
		
		
		transform.position = mStartMove + (mEndMove - mStartMove) * mMoveProgress;
		
		mCurrentTile = null;
		mNextTile = null;
		
		if(mMoveProgress > 0.9999f) {
			MovementFinished();	
		}
	}
	
	/// <summary>
	/// The fall drops two tile sizes in y on the same timing as a move. At the end the robot is
	/// disabled and no longer falling, but its GameObject stays active.
	/// </summary>
	private void AdvanceFalling() {
		float speedMultiplier = Mathf.Max (2f, PlayerPrefs.GetFloat("speedMultiplier"));
		mFallProgress = Mathf.Min(1f, mFallProgress + (Time.deltaTime
				                  * speedMultiplier));
		
		
		transform.position = mStartFall + (mEndFall - mStartFall) * mFallProgress;
		
		mCurrentTile = null;
		mNextTile = null;
		
		if(mFallProgress > 0.9999f) {
			mHasBeenDisabled = true;
			mIsFalling = false;
			
			if(color == RobotColor.Black || color == RobotColor.White) {
				EMGame.mainGame.GetComponent<GameData>().playerProgression.UnlockAchievement(AchievementInfo.Achievement.FallingForYou);
			}
		}
	}
	
	/// <summary>
	/// Landing effects run in this order: snap to the target, end magnetization if needed, apply
	/// tile and cinematic direction (skipped while still magnetized), then switches, electricity,
	/// teleporter and stop. Hearts are collected both before and after the teleporter, so a heart
	/// on the arrival tile is also picked up.
	/// </summary>
	private void MovementFinished() {
		mIsMoving = false;
		
		transform.position = mEndMove;
		mCurrentTile = null;
		mNextTile = null;
		
		CheckMagnetizationEnd();
		
		if(!mIsMagnetized) {
			var tile = CurrentTile();
			FaceTile(tile.gameObject);
			
			
			// Runs after FaceTile, so a cinematic program's direction overrides any arrow under
			// the robot.
			FaceTileForCinematic();
		}
		
		if(color == RobotColor.Black || color == RobotColor.White) {
			CollectHeart();
		}
		
		CheckElectricitySwitches();
		CheckElectricity();
		CheckTeleporter();
		CheckStop();
		
		if(color == RobotColor.Black || color == RobotColor.White) {
			CollectHeart();
		}
	}
	
	/// <summary>
	/// Freezing cancels any move in progress, and each Try method returns early while frozen.
	/// </summary>
	public bool frozenForCinematic {
		get { return mFrozenForCinematic; }
		set {
			mFrozenForCinematic = value;
			
			if(mFrozenForCinematic) {
				CancelCurrentAction();
			}
		}
	}
	
	public bool disableBump {
		get { return mDisableBump; }
		set { mDisableBump = value; }
	}
	
	/// <summary>
	/// The program is a string of u, d, l and r. Setting it restarts it and consumes the first
	/// character at once, and each finished move consumes one more. With "rru", the robot faces
	/// right, right, then up, and after the third move ShouldMove stops it.
	/// </summary>
	public string cinematicMovement {
		get { return mCinematicMovement; }
		set {
			mCinematicMovement = value;
			mCinematicMovementProgress = 0;
			FaceTileForCinematic();
		}
	}
	
	private void FaceTileForCinematic() {
		if(mCinematicMovement == null) {
			return;
		}
		
		if(mCinematicMovementProgress >= cinematicMovement.Length) {
			return;
		}
		
		// Characters other than u, d, l or r leave the direction as it is but still use up a step.
		string nextChar = cinematicMovement.Substring(mCinematicMovementProgress, 1);
		if(nextChar.Equals("u")) {
			mDirection = new Vector2(0, 1);
		}
		else if(nextChar.Equals("d")) {
			mDirection = new Vector2(0, -1);
		}
		else if(nextChar.Equals("l")) {
			mDirection = new Vector2(-1, 0);
		}
		else if(nextChar.Equals("r")) {
			mDirection = new Vector2(1, 0);
		}
		
		mCinematicMovementProgress++;
		
	}
	
	
	
	
	/// <summary>
	/// Marking the robot as bumped stops a blocked-move bump on the stop tile. It turns to face
	/// south unless magnetized or the "LEVEL_SUPPRESS_INTRO" cinematic variable is set.
	/// </summary>
	private void CheckStop() {
		var tile = CurrentTile();
		if(tile != null && tile.name.Contains("stop") ) {
			mHasBumped = true;
			
			if(!mIsMagnetized && EMGame.mainGame.GetComponent<CinematicManager>().GetCinematicControlVariable("LEVEL_SUPPRESS_INTRO") == null) {
				mDirection = new Vector2(0, -1);
			}
			
			UpdateAnimationState(RobotAnimation.Idle);
		}
	}
	
	/// <summary>
	/// Magnetization ends when the next tile is off the map or an entity whose name contains
	/// "metal" is directly ahead. The sound, clip and spawned effects are then torn down.
	/// </summary>
	private void CheckMagnetizationEnd() {
		if(mIsMagnetized) {
			var tile = NextTile();
			if(tile == null) {
				mIsMagnetized = false;
			}
			
			var entity = EntityAtPosition(NextTilePosition());
			if(entity != null && entity.gameObject.name.Contains("metal")) {
				mIsMagnetized = false;
				
				if(entity.GetComponent<Animator>() != null) {
					entity.GetComponent<Animator>().Play("MagneticBox_Pulse");
				}
			}
			
			if(!mIsMagnetized) {
				UpdateMagnetPullSFX();
				UpdateAnimationState(RobotAnimation.Walk);
				DestroyMagnetAnimationItems();
			}
		}
	}
	
	private void DestroyMagnetAnimationItems() {
		if(mCreatedMagnet != null) {
			GameObject.Destroy(mCreatedMagnet);
			mCreatedMagnet = null;
		}
		
		if(mCreatedMagnetizeFX != null) {
			GameObject.Destroy(mCreatedMagnetizeFX);
			mCreatedMagnetizeFX = null;
		}
		
		if(mCreatedTractorFX != null) {
			GameObject.Destroy(mCreatedTractorFX);
			mCreatedTractorFX = null;
		}
	}
	
	/// <summary>
	/// A robot landing on a live electricity tile is marked both shocked and disabled, and
	/// EntityAtPosition keeps treating shocked robots as obstacles.
	/// </summary>
	private void CheckElectricity() {
		if(mIsMagnetized) {
			return;
		}
		
		var tile = CurrentTile();
		
		if(tile.name.EndsWith("electricityon")) {
			mHasBeenShocked = true;
			mHasBeenDisabled = true;
			
			if(color == RobotColor.Black || color == RobotColor.White) {
				EMGame.mainGame.GetComponent<GameData>().playerProgression.UnlockAchievement(AchievementInfo.Achievement.ShortCircuit);
			}
			else {
				EMGame.mainGame.GetComponent<GameData>().playerProgression.UnlockAchievement(AchievementInfo.Achievement.ShockAndLaw);
			}
			
			
			tile.GetComponent<ElectricTile>().Trigger();	
			UpdateAnimationState(RobotAnimation.Electrocute);
			SoundManager.mainSoundManager.PostEvent("playElectricShock");
		}
	}
	
	private void CheckElectricitySwitches() {
		if(mIsMagnetized) {
			return;
		}
		
		// Only the first robot to land on a power tile in a step toggles the circuit. The flag
		// lives on the shared controller.
		if(mSimFlowController.electricityToggledThisStep) {
			return;
		}
		
		var tile = CurrentTile();
		
		if(tile.name.Contains("_power")) {
			mSimFlowController.electricityToggledThisStep = true;
			
			bool isOn = tile.name.EndsWith("on");
			if(isOn) {
				SoundManager.mainSoundManager.PostEvent("playElectricPowerOff");
			}
			else {
				SoundManager.mainSoundManager.PostEvent("playElectricPowerOn");
			}
			
			// Every power sibling under the same parent is flipped between on and off, and every
			// electricity sibling is toggled.
			foreach(Transform child in tile.parent) {
				var name = child.name;
				if(name.Contains("_power")) {
					var newName = isOn ? name.Replace("on", "off") : name.Replace("off", "on");
					var newSprite = isOn ? "Special_ElectricTile_Toggle_Inactive" : "Special_ElectricTile_Toggle_Active";
					child.name = newName;
					child.GetComponent<SpriteRenderer>().sprite = EMPlatformSpecificDataManager.instance.SpriteWithName(newSprite);
				}
				if(name.Contains("_electricity")) {
					child.GetComponent<ElectricTile>().Toggle(false);
				}
			}
		}
	}
	
	/// <summary>
	/// Called from StartMovement after mIsMoving is set. It plays the warp effect at the
	/// destination teleporter if that teleporter's number is above 0.
	/// </summary>
	private void CheckTeleporterStart() {
		if(mIsMoving && !mIsMagnetized) {
			var tile = TileAtPosition(mEndMove);
			var teleporter = tile.GetComponent<Teleporter>();
			if(teleporter != null && teleporter.number > 0) {
				teleporter.PlayWarpFX();
				SoundManager.mainSoundManager.PostEvent("playTeleport");
			}
		}
	}
	
	
	/// <summary>
	/// The robot jumps to the matching teleporter's x and y, keeping its own z. The caches are
	/// cleared, but the arrival tile's arrows are not applied.
	/// </summary>
	private void CheckTeleporter() {
		if(mIsMagnetized) {
			return;
		}
		
		var tile = CurrentTile();
		var teleporter = tile.GetComponent<Teleporter>();
		if(teleporter != null) {
			var otherTeleporter = teleporter.MatchingTeleporter();
			if(otherTeleporter != null) {
				transform.position = new Vector3(otherTeleporter.transform.position.x, otherTeleporter.transform.position.y, transform.position.z);
				
				mCurrentTile = null;
				mNextTile = null;
				
				EMGame.mainGame.GetComponent<GameData>().playerProgression.UnlockAchievement(AchievementInfo.Achievement.BeamMeUpBotty);
				otherTeleporter.PlayWarpFX();
			}
		}
	}
	
	/// <summary>
	/// The first departure from glass cracks it, and the departure from cracked glass breaks it.
	/// </summary>
	private void CheckGlass() {
		if(mIsMagnetized) {
			return;
		}
		
		var tile = CurrentTile();
		
		if(tile.name.Equals("TILE_glass")) {
			tile.GetComponent<GlassTile>().Crack();
		}
		else if(tile.name.Equals("TILE_glasscracked")) {
			tile.GetComponent<GlassTile>().Break();
			EMGame.mainGame.GetComponent<GameData>().playerProgression.UnlockAchievement(AchievementInfo.Achievement.WalkingOnBrokenGlass);
		}
	}
	
	/// <summary>
	/// Deactivating the heart also removes it from later EntityAtPosition searches, which skip
	/// inactive children.
	/// </summary>
	private void CollectHeart() {
		Transform heart = HeartAtPosition(CurrentTilePosition());
		if(heart != null) {
			heart.gameObject.SetActive(false);
			EMEventDispatcher.instance.FireEvent("HeartsChanged", null);
			SoundManager.mainSoundManager.PostEvent("playHeartWalkover");
		}
	}
	
	public Vector3 NextTilePosition() {
		return NextTilePosition(1);
	}
	
	public Vector3 CurrentTilePosition() {
		return transform.position;
	}
	
	/// <summary>
	/// A null result is not a cached value, so the scan repeats on each call while the robot is
	/// off-map.
	/// </summary>
	public Transform CurrentTile() {
		if(mCurrentTile == null) {
			mCurrentTile = TileAtPosition(transform.position);
		}
		
		return mCurrentTile;
	}
	
	public Transform NextTile() {
		if(mNextTile == null) {
			mNextTile = TileAtPosition(NextTilePosition(1));
		}
		
		return mNextTile;
	}
	
	/// <summary>
	/// Lets other code drop stale lookups after tiles have been moved.
	/// </summary>
	public void ClearTileCache() {
		mCurrentTile = null;
		mNextTile = null;
	}
	
	
	/// <summary>
	/// On a conveyor the robot rides in Idle with a short random wait of at most 0.75 seconds.
	/// Magnetized robots use MagnetDrive, and all other moves use Walk.
	/// </summary>
	private void StartMovement() {
		StartMovement(NextTilePosition());
		
		if(!mIsMagnetized) {
			Transform tile = CurrentTile();
			if(tile != null && tile.gameObject.name.Contains("conveyor")) {
				UpdateAnimationState(RobotAnimation.Idle, 0.25f);
			}
			else {
				UpdateAnimationState(RobotAnimation.Walk);
			}
		}
		else {
			UpdateAnimationState(RobotAnimation.MagnetDrive);
		}
	}
	
	private void StartMovement(Vector3 target) {
		// mIsMoving must be set before CheckTeleporterStart, which only acts while moving.
		mIsMoving = true;
		mMoveProgress = 0;
		
		mStartMove = transform.position;
		mEndMove = target;
		
		CheckTeleporterStart();
	}
	
	/// <summary>
	/// A failing attempt leaves mIsMagnetized false but still plays the magnet sequence.
	/// </summary>
	private void StartMagnetization() {
		if(!mIsFailingMagnetization) {
			mIsMagnetized = true;
		}
		
		PlayMagnetizationAnimation();
		EMGame.mainGame.GetComponent<GameData>().playerProgression.UnlockAchievement(AchievementInfo.Achievement.HowDoTheyWork);
		
		SoundManager.mainSoundManager.PostEvent("playMagnetAttach");
		UpdateMagnetPullSFX();
		
		// If DistanceForMagnetizingObstacle returns 0, this looks at the robot's own position,
		// where EntityAtPosition skips the robot itself.
		Transform entity = EntityAtPosition(NextTilePosition(DistanceForMagnetizingObstacle()));
		if(entity != null && entity.gameObject.name.Contains("metalcrate")) {
			entity.GetComponent<Animator>().Play("MagneticBox_Active");
		}
		
	}
	/// <summary>
	/// The sound is edge-triggered: start and stop events are posted only when the wanted state
	/// differs from the one last posted. It plays only while magnetized and no menu, dialog or hint
	/// is showing.
	/// </summary>
	private void UpdateMagnetPullSFX() {
		
		bool shouldPlaySFX = !EMGame.mainGame.GetComponent<EMMenuStack>().AnyMenusOpen()
			&& !EMDialogQueue.mainQueue.AnyDialogsOpen()
			&& !mSimFlowController.IsHintDisplayVisible()
			&& mIsMagnetized;
		
		if(!shouldPlaySFX && mIsPlayingMagnetPullSFX) {
			SoundManager.mainSoundManager.PostEvent("stopMagnetPull");
			mIsPlayingMagnetPullSFX = false;
		}
		
		if(shouldPlaySFX && !mIsPlayingMagnetPullSFX) {
			SoundManager.mainSoundManager.PostEvent("playMagnetPull");
			mIsPlayingMagnetPullSFX = true;
		}
	}
	
	/// <summary>
	/// The robot's z is set one unit beyond the hole, or to 999 if there is no Hole component, and
	/// it drops two tile sizes in y.
	/// </summary>
	private void StartFalling() {
		mIsFalling = true;
		mFallProgress = 0f;
		
		var tile = CurrentTile();
		var hole = tile.GetComponent<Hole>();
		
		var zdepth = hole != null ? hole.transform.position.z + 1 : 999f;
		transform.position = new Vector3(transform.position.x, transform.position.y, zdepth);
		
		mCurrentTile = null;
		mNextTile = null;
		mStartFall = transform.position;
		mEndFall = transform.position + new Vector3(0, -1, 0) * TileData.tileSize * 2;
		
		SoundManager.mainSoundManager.PostEvent("playFallHole");
		UpdateAnimationState(RobotAnimation.Fall);
	}
	
	private static float TileSize() {
		return TileData.tileSize;	
	}
	
	/// <summary>
	/// On a conveyor, the tile's z rotation overrides mDirection, unless the robot is magnetized or
	/// running a cinematic program. A rotation of 0 means down, 90 right and 180 up, and any other
	/// value means left. For example, with tile size s at (0,0) on a 90-degree conveyor, a distance
	/// of 2 gives (2s,0). The achievement call repeats on every conveyor lookup.
	/// </summary>
	public Vector3 NextTilePosition(int distance) {
		var direction = mDirection;
		
		var tile = CurrentTile();
		if(tile != null && tile.name.EndsWith("conveyor") && !mIsMagnetized && mCinematicMovement == null) {
			
			float lz = tile.localRotation.eulerAngles.z;
			if(Mathf.Abs(lz) < 0.1f) {
				direction = new Vector2(0, -1);
			}
			else if(Mathf.Abs(lz - 90f) < 0.1f) {
				direction = new Vector2(1, 0);
			}
			else if(Mathf.Abs(lz - 180f) < 0.1f) {
				direction = new Vector2(0, 1);
			}
			else {
				direction = new Vector2(-1, 0);
			}
			
			EMGame.mainGame.GetComponent<GameData>().playerProgression.UnlockAchievement(AchievementInfo.Achievement.SmoothMove);
		}
		
		float tileSize = TileSize();
		return transform.position + new Vector3(direction.x, direction.y, 0) * tileSize * distance;
	}
	
	public void ClearData() {}
	
	/// <summary>
	/// A failing magnetization also counts as busy, until its magnet has returned.
	/// </summary>
	public bool IsBusy() {
		return mIsMoving || mIsFalling || mIsMagnetized || mIsFailingMagnetization;
	}
	
	/// <summary>
	/// CancelInvoke drops any pending magnet firing or capture effect, so no stale callback reaches
	/// the reset robot.
	/// </summary>
	public void Reset() {
		transform.position = mStartPosition;
		
		mCurrentTile = null;
		mNextTile = null;
		
		mIsMoving = false;
		
		mMoveProgress = 0f;
		mDirection = this.initialDirection;
		
		mIsFalling = false;
		mFallProgress = 0f;
		
		transform.localScale = Vector3.one;
		
		mHasBumped = false;
		mPossibleBump = false;
		mImpossibleBump = false;
		
		mIsMagnetized = false;
		mIsFailingMagnetization = false;
		
		DestroyMagnetAnimationItems();
		
		mIsFiringMagnet = false;
		
		mHasBeenDisabled = false;
		mHasBeenShocked = false;
		
		mLamentReplacesCelebration = false;
		mCapturingRobots.Clear();
		
		CancelInvoke();
		
		RobotSprite robotSprite = GetComponentInChildren<RobotSprite>();
		if(robotSprite != null) {
			robotSprite.Reset();
		}
		
		mFrozenForCinematic = false;
		mDisableBump = false;
		mCinematicMovementProgress = 0;
		
		UpdateAnimationState(RobotAnimation.Idle);		
		
		//disable capture child object
		Transform captureObject = transform.FindChild("Capture_Electrocute");
		if(captureObject != null) {
			captureObject.gameObject.SetActive(false);
		}
		
		mArrowsSteppedOn = 0;
		mSwitchesSteppedOn = 0;
		UpdateMagnetPullSFX();
	}
	
	/// <summary>
	/// A zero direction is never stored, so initialDirection keeps its last facing.
	/// </summary>
	public void Snapshot() {
		if(Mathf.Abs(mDirection.x) > 0.5f || Mathf.Abs(mDirection.y) > 0.5f) {
			initialDirection = mDirection;
		}
	}
	
	/// <summary>
	/// While moving, this returns the destination, so other code treats that tile as already
	/// occupied.
	/// </summary>
	public Vector3 IntendedPosition() {
		if(!mIsMoving) {
			return transform.position;
		}
		
		return mEndMove;
	}
	
	/// <summary>
	/// Scans forward while tiles exist. Hearts and pushables are passed over, and the first metal
	/// entity returns its step count. Any other entity, or running off the map, returns 0. For
	/// example, a heart one tile ahead and metal three tiles ahead gives 3.
	/// </summary>
	int DistanceForMagnetizingObstacle() {
		int distance = 1;
		
		Vector3 position = NextTilePosition(distance);
		Transform tile = NextTile();
		
		while(tile != null) {
			Transform entity = EntityAtPosition(position);
			if(entity != null) {
				if(entity.name.Contains("metal")) {
					return distance;	
				}
				else if(entity.name.Contains("heart") || entity.GetComponent<Pushable>() != null) {
					//do nothing	
				}
				else {
					return 0;
				}
			}
			
			distance++;
			position = NextTilePosition(distance);
			tile = TileAtPosition(position);
		}
		
		return 0;
		
	}
	
	/// <summary>
	/// Returns the tile just before the first metal entity. Without allowNonMetal, a non-metal
	/// blocker or no metal at all gives the float.MaxValue marker. With allowNonMetal, it gives the
	/// tile before the blocker or the last on-map tile. Metal one tile ahead yields the robot's own
	/// position.
	/// </summary>
	Vector3 PositionForMagnetizingObstacle(bool allowNonMetal = false) {
		int distance = 1;
		
		Vector3 position = NextTilePosition(distance);
		Transform tile = NextTile();
		
		while(tile != null) {
			
			Transform entity = EntityAtPosition(position);
			if(entity != null) {
				if(entity.name.Contains("metal")) {
					return NextTilePosition(distance - 1);	
				}
				else if(entity.name.Contains("heart") || entity.GetComponent<Pushable>() != null) {
					//do nothing	
				}
				else {
					if(allowNonMetal) {
						return NextTilePosition(distance - 1);	
					}
					else {
						return new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
					}
				}
			}
			
			distance++;
			position = NextTilePosition(distance);
			tile = TileAtPosition(position);
		}
		
		if(allowNonMetal) {
			return NextTilePosition(distance - 1);
		}
		else {
			return new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		}
	}
	
	/// <summary>
	/// These fields track the spawned magnet objects and the in-flight flag. They are cleared by
	/// DestroyMagnetAnimationItems and Reset.
	/// </summary>
	bool mIsFiringMagnet = false;
	GameObject mCreatedMagnet;
	GameObject mCreatedMagnetizeFX;
	GameObject mCreatedTractorFX;
	Vector3 mMagnetizationTarget;
	bool mLamentReplacesCelebration = false;
	bool mIsPlayingMagnetPullSFX = false;
	
	private bool mFrozenForCinematic = false;
	private bool mDisableBump = false;
	private string mCinematicMovement;
	
	private int mCinematicMovementProgress = 0;
	
	
	/// <summary>
	/// Posts the stop event if the pull sound was playing, so it does not outlive the robot.
	/// </summary>
	void OnDestroy() {
		mIsMagnetized = false;
		mIsFailingMagnetization = false;
		UpdateMagnetPullSFX();
	}
	
	/// <summary>
	/// The float overload gives a wait between 0 and 3 times scale seconds.
	/// </summary>
	public void ResetIdleWaitTime(float scale = 1f) {
		mIdleWaitTime = Random.Range(0, 3 * scale);
	}
	
	/// <summary>
	/// Without a magnet prefab, nothing is spawned or scheduled. The magnet is named "Magnet" so
	/// ShouldMove ignores it, and it is parented beside the robot. Its clip and the effect index
	/// follow the facing, and FireMagnetAtTarget runs half a second later.
	/// </summary>
	public void PlayMagnetizationAnimation() {
		
		if(magnet == null) {
			return;	
		}
		
		mIsFiringMagnet = true;
		UpdateAnimationState(RobotAnimation.Idle);
		
		//spawn a magnet above, in the direction we're facing
		mCreatedMagnet = GameObject.Instantiate(magnet) as GameObject;
		mCreatedMagnet.name = "Magnet";
		var magnetSpawnPosition = transform.position;
		if(mDirection.y > 0.1f) {
			magnetSpawnPosition.y += TileData.tileSize / 2;
		}
		mCreatedMagnet.transform.parent = transform.parent;
		mCreatedMagnet.transform.position = magnetSpawnPosition;
		
		var childAnim = mCreatedMagnet.transform.FindChild("MagnetSprite").GetComponent<Animator>();
		int fxPrefabIndex = 0;
		if(mDirection.y > 0.1f) {
			string magnetAnimationName = "MagnetObject_North_" + RobotColorNameForAnimation();
			childAnim.Play(magnetAnimationName);
			fxPrefabIndex = 3;
		}
		else if(mDirection.y < -0.1f) {
			string magnetAnimationName = "MagnetObject_South_" + RobotColorNameForAnimation();
			childAnim.Play(magnetAnimationName);
			fxPrefabIndex = 0;
		}
		else if(mDirection.x > 0.1f) {
			string magnetAnimationName = "MagnetObjectFire_EastWest_" + RobotColorNameForAnimation();
			mCreatedMagnet.transform.localScale = new Vector3(-1, 1, 1);
			childAnim.Play (magnetAnimationName);
			fxPrefabIndex = 2;
		}
		else if(mDirection.x < -0.1f) {
			string magnetAnimationName = "MagnetObjectFire_EastWest_" + RobotColorNameForAnimation();
			childAnim.Play (magnetAnimationName);
			fxPrefabIndex = 1;
		}
		
		UpdateAnimationState(RobotAnimation.MagnetSpawn);
		
		mCreatedMagnetizeFX = GameObject.Instantiate(magnetieFXPrefabs[fxPrefabIndex]) as GameObject;
		mCreatedMagnetizeFX.name = "MagnetizeFX";
		
		//fire it at the next identified
		var magnetizeFXPosition = this.transform.position;
		magnetizeFXPosition.y += 80 + (mDirection.y*(TileData.tileSize / 1.5f));
		if(mDirection.y > 0.1f) {
			var fxOffset = TileData.tileSize / 2;
			magnetizeFXPosition.y += fxOffset;
		}
		
		magnetizeFXPosition.x += (mDirection.x*(TileData.tileSize / 1.5f));
		mCreatedMagnetizeFX.transform.parent = transform.parent;
		mCreatedMagnetizeFX.transform.position = magnetizeFXPosition;
		
		
		Invoke("FireMagnetAtTarget", 0.5f);
	}
	
	/// <summary>
	/// The target is taken with allowNonMetal true, so a failing attempt still flies to the tile
	/// before whatever blocks it. The 0.5-second tween then calls OnFireMagnetFinished.
	/// </summary>
	public void FireMagnetAtTarget()
	{
		Destroy(mCreatedMagnetizeFX);
		mCreatedMagnetizeFX = null;
		
		UpdateAnimationState(RobotAnimation.MagnetPull);
		
		mMagnetizationTarget = PositionForMagnetizingObstacle(true);
		
		var travelTarget = mMagnetizationTarget;
		var directionToTarget = (travelTarget - mCreatedMagnet.transform.position).normalized;
		// Horizontal shots are offset half a tile along the flight direction, scaled by the
		// magnet's mirroring, while vertical shots are shifted half a tile left.
		if(!Mathf.Approximately(mDirection.x, 0)) {
			travelTarget.x += directionToTarget.x * (TileData.tileSize / 2) * mCreatedMagnet.transform.localScale.x;
		}
		else {
			travelTarget.x -= (TileData.tileSize / 2);
		}
		
		TweenPosition.Begin(mCreatedMagnet, 0.5f, travelTarget).AddOnFinished(new EventDelegate.Callback(OnFireMagnetFinished));
	}
	
	void UpdateTractor() {
		if(mCreatedTractorFX != null && mIsMagnetized) {
			
			
			
			// The beam is stretched by the distance to the target plus half a tile, measured in
			// tiles. For example, a target three tiles away gives a factor of 3.5, so the z scale
			// is 3.5 and 224 particles are allowed.
			var distance = EMMath.Distance2D(mMagnetizationTarget, transform.position) + TileData.tileSize / 2;
			var factor = distance / TileData.tileSize;
			
			var fxPosition = transform.position;
			if(Mathf.Approximately(mDirection.y, 0)) {
				mCreatedTractorFX.transform.localScale = new Vector3(1f, 1f, (factor));
				fxPosition.y += (80);
				fxPosition.x += (TileData.tileSize / 2.25f)*factor*mDirection.x;
			}
			else {
			
				mCreatedTractorFX.transform.localScale = new Vector3(1f, 1f, (factor));
				fxPosition.y += (TileData.tileSize / 2.25f)*factor*mDirection.y + 80;
				
				
				
			}
			
			mCreatedTractorFX.particleSystem.maxParticles = (int)(64 * factor);
			mCreatedTractorFX.particleSystem.emissionRate = (int)(64 * factor);
			mCreatedTractorFX.particleSystem.Simulate(0f);
			mCreatedTractorFX.transform.position = fxPosition;
		}
	}
	
	/// <summary>
	/// The tractor prefab is chosen with the same four-way index as the magnetize effect, then
	/// sized at once by UpdateTractor.
	/// </summary>
	void CreateTractor() {
		
		var tractorFXIndex = 0;
		if(mDirection.y > 0.1f) {
			tractorFXIndex = 3;
		}
		else if(mDirection.y < -0.1f) {
			tractorFXIndex = 0;
		}
		else if(mDirection.x > 0.1f) {
			tractorFXIndex = 2;
		}
		else if(mDirection.x < -0.1f) {
			tractorFXIndex = 1;
		}
		
		mCreatedTractorFX = GameObject.Instantiate(tractorFXPrefabs[tractorFXIndex]) as GameObject;
		mCreatedTractorFX.transform.parent = transform.parent;
		
		UpdateTractor();
	}
	
	/// <summary>
	/// The callback is removed from the current tweener so it cannot fire again. On success, the
	/// tractor is created and the robot starts driving. On failure, the magnet is tweened back to
	/// the robot.
	/// </summary>
	public void OnFireMagnetFinished()
	{
		
		UITweener.current.RemoveOnFinished(new EventDelegate(this, "OnFireMagnetFinished"));
		
		if(!mIsFailingMagnetization) {
			mIsFiringMagnet = false;
			
			CreateTractor();
			
			this.StartMovement();
		}
		else {
			SoundManager.mainSoundManager.PostEvent("playMagnetNoAttach");
			TweenPosition.Begin(mCreatedMagnet, 0.5f, this.transform.localPosition).AddOnFinished(new EventDelegate.Callback(OnReturnMagnetFinished));
		}
	}
	
	/// <summary>
	/// A failed magnetization ends with the magnet objects destroyed and the robot disabled and
	/// marked shocked. Only Red robots return to Idle.
	/// </summary>
	public void OnReturnMagnetFinished() {
		UITweener.current.RemoveOnFinished(new EventDelegate(this, "OnReturnMagnetFinished"));
		
		DestroyMagnetAnimationItems();
		
		mIsFailingMagnetization = false;
		mHasBeenDisabled = true;
		mIsFiringMagnet = false;	
		mHasBeenShocked = true;
		if(color == Robot.RobotColor.Red) {
			UpdateAnimationState(RobotAnimation.Idle);
		}
	}
	
	/// <summary>
	/// Duplicate capturers are ignored.
	/// </summary>
	public void Capture(Robot capturingRobot) {
		
		if(!mCapturingRobots.Contains(capturingRobot)) {
			mCapturingRobots.Add(capturingRobot);
		}
	}
	
	/// <summary>
	/// Returns false while this robot is falling, and otherwise true if any capturer is active, not
	/// disabled and not falling.
	/// </summary>
	public bool CaptureIsStillValid() {
		if(mIsFalling) {
			return false;	
		}
		
		bool result = false;
		for(int i=0; i<mCapturingRobots.Count; i++) {
			if(mCapturingRobots[i].gameObject.activeSelf
			   && !mCapturingRobots[i].hasBeenDisabled
			   && !mCapturingRobots[i].isFalling) {
				result = true;
			}
		}
		
		return result;
	}
	
	
	/// <summary>
	/// Uses the same validity rules as CaptureIsStillValid, but collects the matching robots.
	/// </summary>
	public List<Robot> ValidCapturingRobots() {
		List<Robot> result = new List<Robot>();
		for(int i=0; i<mCapturingRobots.Count; i++) {
			if(mCapturingRobots[i].gameObject.activeSelf
			   && !mCapturingRobots[i].hasBeenDisabled
			   && !mCapturingRobots[i].isFalling) {
				result.Add(mCapturingRobots[i]);
			}
		}
	
		return result;
	}
	
	/// <summary>
	/// The pending call is cancelled by Reset through CancelInvoke.
	/// </summary>
	public void PlayCaptureAnimationAfterDelay(float delay) {
		Invoke("PlayCaptureAnimation", delay);
	}
	
	/// <summary>
	/// The capture shows the Electrocute clip. Stop then Play restarts the child's particles from
	/// the beginning, and the child is hidden 1.3 seconds later.
	/// </summary>
	public void PlayCaptureAnimation() {
	
		UpdateAnimationState(RobotAnimation.Electrocute);
		
		//enable and play child capture object
		Transform captureObject = transform.FindChild("Capture_Electrocute");
		if(captureObject != null) {
			captureObject.gameObject.SetActive(true);
			captureObject.particleSystem.Stop();
			captureObject.particleSystem.Play();
			
			Invoke("StopCaptureParticleFX", 1.3f);
		}
	}
	
	/// <summary>
	/// Hides the capture effect again, and does nothing if the child is missing.
	/// </summary>
	private void StopCaptureParticleFX() {
		//disable capture child object
		Transform captureObject = transform.FindChild("Capture_Electrocute");
		if(captureObject != null) {
			captureObject.gameObject.SetActive(false);
		}
	}
}
