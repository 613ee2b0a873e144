using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Remembers the state of its object and everything under it (name, active, local position,
/// rotation and scale, sprite) and puts it back on a rewind. The name carries the state of many
/// tiles (switches, glass, power), so it is restored too.
/// </summary>
public class Snapshottable : MonoBehaviour
{
	public delegate void SnapshotRestored();
	public event SnapshotRestored snapshotRestored;

	private class State
	{
		public Transform transform;
		public string name;
		public bool active;
		public Vector3 position;
		public Quaternion rotation;
		public Vector3 scale;
		public Sprite sprite;
	}

	private List<State> mStates = new List<State>();

	public void TakeSnapshot()
	{
		mStates.Clear();
		foreach (Transform t in GetComponentsInChildren<Transform>(true))
		{
			SpriteRenderer spriteRenderer = t.GetComponent<SpriteRenderer>();
			mStates.Add(new State { transform = t, name = t.name, active = t.gameObject.activeSelf, position = t.localPosition,
				rotation = t.localRotation, scale = t.localScale, sprite = spriteRenderer != null ? spriteRenderer.sprite : null });
		}
	}

	public void RestoreToLastSnapshot()
	{
		foreach (State s in mStates)
		{
			s.transform.name = s.name;
			s.transform.gameObject.SetActive(s.active);
			s.transform.localPosition = s.position;
			s.transform.localRotation = s.rotation;
			s.transform.localScale = s.scale;
			SpriteRenderer spriteRenderer = s.transform.GetComponent<SpriteRenderer>();
			if (spriteRenderer != null)
			{
				spriteRenderer.sprite = s.sprite;
			}
		}
		if (snapshotRestored != null)
		{
			snapshotRestored();
		}
	}
}
