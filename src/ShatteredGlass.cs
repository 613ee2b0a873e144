/*
 * Plays a glass-breaking flip-book: enabling restarts at sprite 01, then Update steps to the next
 * sprite each time mDelay (0.05 s) of frame time runs out.
 */
using UnityEngine;

public class ShatteredGlass : MonoBehaviour
{
	private int mFrame;

	private float mTimer;

	private float mDelay = 0.05f;

	private void Start()
	{
		mFrame = 0;
		mTimer = mDelay;
	}

	private void OnEnable()
	{
		mFrame = 0;
		mTimer = mDelay;
		GetComponent<SpriteRenderer>().sprite = EMPlatformSpecificDataManager.instance.SpriteWithName("Special_GlassTile_Broken_01");
	}

	private void Update()
	{
		// Frames 1 to 3 show sprites 02 to 04, frame 4 clears the sprite, and stepping stops at 5.
		if (mFrame >= 5)
		{
			return;
		}
		mTimer -= Time.deltaTime;
		if (!(mTimer < 0f))
		{
			return;
		}
		mTimer = mDelay;
		mFrame++;
		if (mFrame > 3)
		{
			GetComponent<SpriteRenderer>().sprite = null;
			return;
		}
		int spriteNumber = mFrame + 1;
		string spriteName = "Special_GlassTile_Broken_0" + spriteNumber;
		GetComponent<SpriteRenderer>().sprite = EMPlatformSpecificDataManager.instance.SpriteWithName(spriteName);
	}
}
