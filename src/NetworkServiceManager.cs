using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NetworkServiceManager : MonoBehaviour
{
	public void ChangeAuthenticator(string email)
	{
	}

}
