using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Snapshottable : MonoBehaviour
{
	public void RestoreToLastSnapshot()
	{
	}

	public delegate void SnapshotRestored();
	public event SnapshotRestored snapshotRestored;

	public void TakeSnapshot()
	{
	}

}
