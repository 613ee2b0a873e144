using UnityEngine;

/// <summary>
/// Shows the sprite of its name in the resolution the device uses (EMPlatformSpecificDataManager).
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class EMMultiResSprite : MonoBehaviour
{
	public string spriteName;

	void Start()
	{
		MarkDirty();
	}

	public void MarkDirty()
	{
		GetComponent<SpriteRenderer>().sprite = EMPlatformSpecificDataManager.instance.SpriteWithName(spriteName);
	}
}
