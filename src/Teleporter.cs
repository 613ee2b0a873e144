using UnityEngine;

/// <summary>
/// A teleporter sends a robot to the other teleporter of the same number; number 0 is an elevator
/// (start or goal) that sends nowhere. The elevator platform moves robots in and out of the level.
/// </summary>
public class Teleporter : MonoBehaviour
{
	public int number;
	public GameObject elevator;
	public GameObject numberPlate;
	public GameObject loop;
	public ParticleSystem warpFX;

	public Teleporter MatchingTeleporter()
	{
		if (number <= 0)
		{
			return null;
		}
		foreach (Teleporter t in SimFlowController.RecursiveComponentsInChildrenIncludingInactive<Teleporter>(GameObject.Find("Level").transform))
		{
			if (t != this && t.number == number && t.gameObject.activeInHierarchy)
			{
				return t;
			}
		}
		return null;
	}

	public void PlayWarpFX()
	{
		warpFX.Play();
	}

	// The looping animation runs while the simulation does.
	public void Snap()
	{
		loop.SetActive(true);
	}

	public void Unsnap()
	{
		loop.SetActive(false);
	}

	public void FadeNumberPlateIn()
	{
		if (number > 0)
		{
			TweenAlpha.Begin(numberPlate, 0.5f, 1f);
		}
	}
}
