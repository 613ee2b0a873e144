/*
 * Makes an object drop into a hole tile. TryToFall checks the tile under the object and starts a
 * fall if that tile's name ends in hole. Update then slides the object two tile sizes straight
 * down and deactivates it. Reset clears the flags but does not reactivate the object or restore
 * its position.
 */
using UnityEngine;

public class Fallable : MonoBehaviour
{
	
	private bool mIsFalling;
	private Vector3 mStartFall;
	private Vector3 mEndFall;
	private float mFallProgress;
	private bool mHasBeenDisabled;
	
	public bool isFalling {
		get {
			return mIsFalling;
		}
	}
	
	public bool hasBeenDisabled {
		get {
			return mHasBeenDisabled;
		}
	}

	public void TryToFall()
	{
		if(!gameObject.activeSelf || mHasBeenDisabled || mIsFalling){
			return;
		}
		
		if(ShouldFall()){
			StartFalling();
		}
	}
	
	private bool ShouldFall()
	{
		Transform tile = Robot.TileAtPosition(CurrentTilePosition());
		if(tile != null && tile.name.EndsWith("hole")){
			return true;
		}
		
		return false;
	}
	
	private void AdvanceFalling()
	{
		float speedMultiplier = Mathf.Max(2f, PlayerPrefs.GetFloat("speedMultiplier"));
		mFallProgress = Mathf.Min(1, mFallProgress + (Time.deltaTime * speedMultiplier));
		
		Vector3 nextPosition = mStartFall + (mEndFall - mStartFall) * mFallProgress;
		transform.position = nextPosition;
		
		// Progress grows by deltaTime times at least 2 and is clamped at 1, so the fall ends
		// within half a second.
		if(mFallProgress > 0.9999f){
			mHasBeenDisabled = true;
			mIsFalling = false;
			gameObject.SetActive(false);
		}
	}
	
	private void StartFalling()
	{
		mIsFalling = true;
		mFallProgress = 0;
		
		Transform tile = Robot.TileAtPosition(CurrentTilePosition());
		// tile is non-null here because ShouldFall just found it at the same position. Without a
		// Hole component, the depth falls back to 999.
		Hole hole = tile.GetComponent<Hole>();
		float nextDepth = hole != null ? hole.transform.position.z + 1 : 999;
		transform.position = new Vector3(transform.position.x, transform.position.y, nextDepth);
		
		mStartFall = transform.position;
		mEndFall = transform.position + (new Vector3(0, -1, 0) * TileData.tileSize * 2);
		
		SoundManager.mainSoundManager.PostEvent("playFallHole");
	}

	public void AdvanceCurrentAction()
	{
		if(!gameObject.activeSelf){
			return;
		}
		
		if(mIsFalling){
			AdvanceFalling();
		}
	}

	public Vector3 CurrentTilePosition()
	{
		return transform.position;
	}

	private void Update()
	{
		AdvanceCurrentAction();
	}

	public void Reset()
	{
		mIsFalling = false;
		mHasBeenDisabled = false;
		mFallProgress = 0;
	}
}
