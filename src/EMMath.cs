/*
 * Returns the XY-plane distance between two points, dropping each z.
 */
using UnityEngine;


public class EMMath {
	public static float Distance2D (Vector3 v1, Vector3 v2) {
		v1.z = 0f;
		v2.z = 0f;
		return Vector3.Distance(v1, v2);
	}
}
