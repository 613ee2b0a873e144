using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EMGameServerRequestEnvelope
{
	public EMGameServerRequestEnvelope(List<object> payload, int ordinance, int status)
	{
	}

	public List<object> payload { get; set; }

	public int status { get; set; }

}
