/*
 * Gives an entity the ID that cinematics find it by, and whether it starts hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CinematicControllable : MonoBehaviour
{
	public string cinematicID;

	public bool startsAsInactive;

}
