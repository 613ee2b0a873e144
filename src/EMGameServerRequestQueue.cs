using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EMGameServerRequestQueue
{
	public void ClearQueueExceptCurrent()
	{
	}

	private static EMGameServerRequestQueue sInstance;
	public static EMGameServerRequestQueue mainQueue
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = new EMGameServerRequestQueue();
			}
			return sInstance;
		}
	}

	public void SendRequest(EMGameServerRequest request)
	{
	}

}
