using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Teleporter : MonoBehaviour
{
	public GameObject elevator;

	public void FadeNumberPlateIn()
	{
	}

	public Teleporter MatchingTeleporter()
	{
		return default(Teleporter);
	}

	public int number;

	public void PlayWarpFX()
	{
	}

	public void Snap()
	{
	}

	public void Unsnap()
	{
	}

}
