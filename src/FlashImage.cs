using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class FlashImage : MonoBehaviour {

	private string mOriginalImage;
	public string flashImage;

	public float interval;
	private double mTimer;

	private string mCurrentImage;

	// Use this for initialization
	void Start () {
		mTimer = interval;
		if(GetComponent<SpriteRenderer>().sprite != null)
		{
			mOriginalImage = GetComponent<SpriteRenderer>().sprite.name;
			mCurrentImage = mOriginalImage;
		}
	}

	// Update is called once per frame
	void Update () {
		mTimer -= Time.deltaTime;
		if(mTimer < 0)
		{
			// Covers a sprite that was null at Start but has been assigned since; with none yet,
			// flashing waits for it.
			if(mOriginalImage == null)
			{
				if(GetComponent<SpriteRenderer>().sprite == null)
				{
					return;
				}
				mOriginalImage = GetComponent<SpriteRenderer>().sprite.name;
				mCurrentImage = mOriginalImage;
			}
			mTimer = interval;
			// Alternates between the original and flash image on each interval.
			if(mCurrentImage.Equals(mOriginalImage))
			{
				mCurrentImage = flashImage;
			}
			else
			{
				mCurrentImage = mOriginalImage;
			}

			// Images are looked up by name, so flashImage must name a sprite the data manager
			// knows.
			Sprite nextSprite = EMPlatformSpecificDataManager.instance.SpriteWithName(mCurrentImage);
			GetComponent<SpriteRenderer>().sprite = nextSprite;
		}
	}
}
