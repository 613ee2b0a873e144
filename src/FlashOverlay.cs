/*
 * Pulses an overlay's alpha between minAlpha and maxAlpha. It can first fade from 0 up to 1 and
 * back down to minAlpha. Setup runs on Start and on each enable, restarting the cycle.
 */
using UnityEngine;

public class FlashOverlay : MonoBehaviour
{	
	public SpriteRenderer overlay;
	public float speedMultiplier = 1;
	public float initialFadeSpeedMultiplier = 1;

	public float minAlpha;
	public float maxAlpha;
	private float mAlpha;
	
	public bool fadeInCompletelyBeforeClamping;
	private bool mFirstFade;
	
	private int mFadeDirection = 1;

	void Start () {
		Setup();
	}
	
	void OnEnable () {
		Setup();
	}
	
	void Setup () {
		mFirstFade = true;
		mFadeDirection = 1;
		
		if (fadeInCompletelyBeforeClamping)
		{
			mAlpha = 0;
		}
		else 
		{
			mAlpha = minAlpha;
		}
		
		overlay.color = new Color(overlay.color.r, overlay.color.g, overlay.color.b, mAlpha);
	}
	
	void Update () {
		if (fadeInCompletelyBeforeClamping && mFirstFade)
		{
			mAlpha += mFadeDirection * Time.deltaTime * initialFadeSpeedMultiplier;
			if (mAlpha > 1f)
			{
				mAlpha = 1f;
				mFadeDirection = -mFadeDirection;
			}
			// Checked only while fading down, so the first climb from 0 passes minAlpha without
			// stopping.
			if (mAlpha < minAlpha && mFadeDirection < 0)
			{
				mAlpha = minAlpha;
				mFirstFade = false;
				mFadeDirection = -mFadeDirection;
			}
		} else 
		{
			mAlpha += mFadeDirection * Time.deltaTime * speedMultiplier;
			if (mAlpha < minAlpha || mAlpha > maxAlpha)
			{
				// Clamps the overshoot and reverses: with minAlpha 0.2, maxAlpha 0.6 and speed 1,
				// each swing takes 0.4 seconds.
				mAlpha = Mathf.Max(minAlpha, Mathf.Min(maxAlpha, mAlpha));
				mFadeDirection = -mFadeDirection;
			}
		}

		overlay.color = new Color(overlay.color.r, overlay.color.g, overlay.color.b, mAlpha);
	}
}
