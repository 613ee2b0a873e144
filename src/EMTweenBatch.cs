/*
 * Waits for a group of UITweeners and, when the last added one finishes, raises tweenBatchFinished
 * and removes this component.
 */
using UnityEngine;
using System.Collections.Generic;

public class EMTweenBatch : MonoBehaviour
{
	public delegate void EMTweenBatchFinished(EMTweenBatch batch);
	
	public event EMTweenBatchFinished tweenBatchFinished;
	
	public object extraData { get; set; }

	private List<UITweener> mTweens = new List<UITweener>();
	
	public void AddTween(UITweener tween)
	{
		mTweens.Add(tween);
		tween.AddOnFinished(this.OnTweenFinished);
	}
	
	void OnTweenFinished()
	{
		UITweener.current.RemoveOnFinished(new EventDelegate(this, "OnTweenFinished"));
		mTweens.Remove(UITweener.current);
		
		// A batch with no tweens added never reaches this point, so it never fires.
		if (mTweens.Count == 0)
		{
			if (tweenBatchFinished != null)
			{
				tweenBatchFinished(this);
			}
			Destroy(this);
		}
	}
}
