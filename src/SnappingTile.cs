using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SnappingTile : MonoBehaviour
{
	public void ActivatePermanent()
	{
	}

	public void Pulse()
	{
	}

	public void Snap(bool b)
	{
	}

	public Transform snappingSpriteActive;

	public Transform snappingSpriteInactive;

	public void Unsnap()
	{
	}

}
