using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EMMultiResSprite : MonoBehaviour
{
	public void MarkDirty()
	{
	}

	public string spriteName { get; set; }

}
