using UnityEngine;

/// <summary>
/// A tile with a plain and a lit sprite. It lights briefly when the simulation starts or a robot
/// steps on it; a stop tile stays lit once reached, until the level is reset.
/// </summary>
public class SnappingTile : MonoBehaviour
{
	public Transform snappingSpriteActive;
	public Transform snappingSpriteInactive;

	private bool mPermanent;

	public void Snap(bool active)
	{
		snappingSpriteActive.gameObject.SetActive(active);
		snappingSpriteInactive.gameObject.SetActive(!active);
	}

	public void Unsnap()
	{
		mPermanent = false;
		CancelInvoke();
		Snap(false);
	}

	public void Pulse()
	{
		if (mPermanent)
		{
			return;
		}
		Snap(true);
		CancelInvoke();
		Invoke("EndPulse", 0.25f);
	}

	void EndPulse()
	{
		Snap(mPermanent);
	}

	public void ActivatePermanent()
	{
		mPermanent = true;
		CancelInvoke();
		Snap(true);
	}
}
