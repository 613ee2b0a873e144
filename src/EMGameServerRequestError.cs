using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EMGameServerRequestError
{
	public EMGameServerRequestError(int code, string message)
	{
	}

	public int code { get; set; }

}
