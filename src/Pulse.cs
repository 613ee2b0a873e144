/*
 * Scales the object back and forth between startScale and endScale; with the defaults, each half
 * of a cycle takes 0.2 seconds. The scale is reset on each enable and restored to startScale on
 * disable.
 */
using UnityEngine;

public class Pulse : MonoBehaviour
{
	private float mScale;
	public float startScale = 1;
	public float endScale = 1.2f;
	public float speed = 1;
	private float mDirection = 1;

	void Start ()
	{
		mScale = startScale;
		mDirection = 1;
	}
	
	void OnEnable ()
	{
		mScale = startScale;
		mDirection = 1;
	}
	
	void OnDisable ()
	{
		gameObject.transform.localScale = new Vector3(startScale, startScale, 1);
	}
	
	void Update ()
	{
		mScale += mDirection * speed * RealTime.deltaTime;
		if (mScale > endScale){
			mScale = endScale;
			mDirection = -1;
		}
		
		if (mScale < startScale){
			mScale = startScale;
			mDirection = 1;
		}
		 
		gameObject.transform.localScale = new Vector3(mScale, mScale, 1);
	}
	
	void LateUpdate()
	{
		// Reapplies the scale after other Update code may have changed it this frame.
		gameObject.transform.localScale = new Vector3(mScale, mScale, 1);
	}
}
