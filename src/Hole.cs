using UnityEngine;

public class Hole : MonoBehaviour
{
	public GameObject forceField;

	void Start()
	{
		// farther objects get pushed behind -- rate depends on sprite sizes of hole objects (currently 20 across)
		float yClipPosition = 3000; // arbitrary -- farthest from camera that things will be
		float spriteSpacing = 20; // height over width - hole
		// Depth grows with y, so lower holes draw in front; a y of -3000 gives depth 0.
		transform.position = new Vector3(transform.position.x, transform.position.y, (transform.position.y + yClipPosition) / spriteSpacing);
		
	}
}
