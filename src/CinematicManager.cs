using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CinematicManager : MonoBehaviour
{
	public string GetCinematicControlVariable(string name)
	{
		return default(string);
	}

	public bool IsCinematicControlVariableSet(string name)
	{
		return default(bool);
	}

	public bool PlayIntroForLevelIfNecessary(int chapter, int level)
	{
		return default(bool);
	}

	public void PlayTutorialIfNecessary()
	{
	}

	public void RestartCurrentCinematic(int startPoint)
	{
	}

	public void SetupLevel100Cinematic()
	{
	}

	public void SetupLevel25Cinematic()
	{
	}

	public void SetupLevel26Cinematic()
	{
	}

	public void SetupLevel50Cinematic()
	{
	}

	public void SetupLevel51Cinematic()
	{
	}

	public void SetupLevel75Cinematic()
	{
	}

	public void SetupLevel76Cinematic()
	{
	}

	public void SetupLevel77Cinematic()
	{
	}

	public void StopAllCinematics()
	{
	}

	public bool suppressIntroOutro { get; set; }

}
