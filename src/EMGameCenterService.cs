using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EMGameCenterService
{
	private static EMGameCenterService sInstance;
	public static EMGameCenterService instance
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = new EMGameCenterService();
			}
			return sInstance;
		}
	}

	public void Update()
	{
	}

}
