/*
 * Moves a game object one tile at a time along conveyor tiles, animating each step.
 * TryToTakeNextStandardAction checks that the object is idle on a conveyor and that the next tile
 * is empty or holds only a heart or Magnet entity, then StartMovement records the start and
 * target. Update then calls AdvanceMovement every frame until progress reaches 1, when the
 * position snaps to the target. Reset returns the object to the position captured in Start.
 */
using UnityEngine;

public class Pushable : MonoBehaviour
{
	private bool	mIsMoving; // set when we're in motion
	private Vector3	mStartMove; // where we started this movement
	private Vector3	mEndMove; // where we're going for this movement
	private float	mMoveProgress; // progress through movement path
	
	private Vector3	mOriginalPosition;
	
	public bool		isMoving	{ get { return mIsMoving; } }

	void Start()
	{
		mOriginalPosition = transform.position;
	}
	
	void Update()
	{
		if (mIsMoving)
		{
			AdvanceMovement();
		}
	}
	
	private void AdvanceMovement()
	{
		// Progress grows by at least 2 per second, so a step lasts at most half a second; a stored
		// multiplier below 2 has no effect.
		float speedMultiplier = Mathf.Max(2f, PlayerPrefs.GetFloat("speedMultiplier"));
		mMoveProgress = Mathf.Min(1f, mMoveProgress + Time.deltaTime * speedMultiplier);

		// wait for a while, then ease out toward the end
		float glideStartProgress = 0.65f;
		// The object holds still for the first 65% of a step, then glides the whole distance.
		if (mMoveProgress > glideStartProgress)
		{
			float normalizedProgress = (mMoveProgress - glideStartProgress) / (1f - glideStartProgress);
			normalizedProgress = Mathf.Min(1f, Mathf.Max(normalizedProgress, 0f));
			float f = normalizedProgress - 1f;
			// Cubic ease-out: at normalized 0.5, f is -0.5 and eased is 0.875, so most of the
			// distance is covered early.
			float easedProgress = f * f * f + 1f;
			easedProgress = Mathf.Min(1f, Mathf.Max(easedProgress, 0f));
			transform.position = mStartMove + (mEndMove - mStartMove) * easedProgress;

			if (mMoveProgress > 0.9999f)
			{
				MovementFinished();
			}
		}
	}
	
	public void StartMovement(Vector3 target)
	{
		mIsMoving = true;
		mMoveProgress = 0f;
		mStartMove = transform.position;
		mEndMove = target;
		SoundManager.mainSoundManager.PostEvent("playPuckKick");
	}
	/// <summary>
	/// Gives the destination while a step is underway, otherwise the current position.
	/// </summary>
	public Vector3 IntendedPosition()
	{
		if (!mIsMoving)
			return transform.position;
		return mEndMove;
	}
	private void MovementFinished()
	{
		mIsMoving = false;
		transform.position = mEndMove;
	}

	public void Reset()
	{
		mIsMoving = false;
		transform.position = mOriginalPosition;
	}

	private Vector3 NextTilePosition()
	{
		// snap to the next tile in the direction the conveyor faces
		Transform tile = Robot.TileAtPosition(transform.position);
		if (tile != null && tile.name.EndsWith("conveyor"))
		{
			Vector2 direction;

			float convZRot = tile.localRotation.eulerAngles.z;
			// A z rotation of 0 points down, 90 right and 180 up; any other angle, including 270,
			// points left.
			if (Mathf.Approximately(convZRot, 0f)) direction = new Vector2(0f, -1f);
			else if (Mathf.Approximately(convZRot, 90f)) direction = new Vector2(1f, 0f);
			else if (Mathf.Approximately(convZRot, 180f)) direction = new Vector2(0f, 1f);
			else direction = new Vector2(-1f, 0f);

			float pullDelta = TileData.tileSize;
			return transform.position + new Vector3(direction.x * pullDelta, direction.y *	pullDelta, 0);
		}
		
		return Vector3.zero;
	}
	
	private bool ShouldMove(bool allowPush = true)
	{
		// are we idle?
		if (mIsMoving)
			return false;

		// only move if we're in a conveyer
		Transform tile = Robot.TileAtPosition(transform.position);
		if (tile == null || !tile.name.EndsWith("conveyor"))
			return false;

		// make sure the next tile is clear
		Transform nextEntity = Robot.EntityAtPosition(NextTilePosition(), gameObject);
		if (nextEntity != null &&
			!nextEntity.gameObject.name.Contains("heart") &&
			!nextEntity.gameObject.name.Contains("Magnet")) return false;

		return true;
	}
	
	public bool TryToTakeNextStandardAction()
	{
		if (!ShouldMove(true)) return false;
		StartMovement(NextTilePosition());
		return true;
	}
}
