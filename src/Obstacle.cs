/*
 * Moves a pushable obstacle tile by tile. CanMoveToPosition accepts a target only if canMove is
 * set, a sibling named tile_ covers it and no sibling named obstacle_ does. MoveToPosition then
 * starts a straight slide that Update advances until it snaps to the target. Reset stops the slide
 * without moving the object back.
 */
using UnityEngine;

public class Obstacle : MonoBehaviour
{
	public bool canMove;
	
	private bool mIsMoving;
	private Vector3 mStartMove;
	private Vector3 mEndMove;
	private float mMoveProgress;

	public void Reset()
	{
		mIsMoving = false;
		mMoveProgress = 0;
	}

	void Start ()
	{
	}
	
	void Update ()
	{
		if(mIsMoving){
			AdvanceMovement();
		}
	}
	
	private void AdvanceMovement()
	{
		float speedMultiplier = Mathf.Max(2f, PlayerPrefs.GetFloat("speedMultiplier"));
		// Advances at deltaTime times at least 2, so any move finishes within half a second;
		// TargetPosition reports the destination meanwhile.
		mMoveProgress = Mathf.Min(1, mMoveProgress + (Time.deltaTime * speedMultiplier));
		
		Vector3 nextPosition = mStartMove + (mEndMove - mStartMove) * mMoveProgress;
		transform.position = nextPosition;
		
		if(mMoveProgress > 0.9999f){
			mIsMoving = false;
			transform.position = mEndMove;
		}
	}

	public bool CanMoveToPosition(Vector3 newPosition)
	{
		if(!canMove){
			return false;
		}
	
		if(TileAtPosition(newPosition) == null || ObstacleAtPosition(newPosition) != null)
		{
			return false;
		}
		
		return true;
	}
	
	public void MoveToPosition(Vector3 newPosition)
	{		
		mIsMoving = true;
		mStartMove = transform.position;
		mEndMove = newPosition;
		mMoveProgress = 0;
	}
	
	public bool IsMoving(){
		return mIsMoving;
	}
	
	public Vector3 TargetPosition()
	{	
		return mIsMoving ? mEndMove : transform.position;
	}
	
	private Transform TileAtPosition(Vector3 position)
	{
		// Searches siblings under the same parent in hierarchy order and returns the first whose
		// sprite bounds contain the point; Bounds.Contains tests z as well as x and y.
		foreach(Transform child in transform.parent){
                if (child.name.StartsWith("tile_")){
                        SpriteRenderer spriteRenderer = child.GetComponent<SpriteRenderer>();
                        Bounds bounds = spriteRenderer.bounds;
                        if(bounds.Contains(position)){
                                return child;
                        }
                }
        }
        
        return null;
	}
	
	private Transform ObstacleAtPosition(Vector3 position)
	{
		foreach(Transform child in transform.parent){
                if (child.name.StartsWith("obstacle_")){
                        SpriteRenderer spriteRenderer = child.GetComponent<SpriteRenderer>();
                        Bounds bounds = spriteRenderer.bounds;
                        if (bounds.Contains(position)) {
                                return child;
                        }
                }
        }
        return null;
	}
}
