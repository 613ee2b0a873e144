using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelMenu : MonoBehaviour
{
	public GameObject levelCompleteFlash;

	public GameObject levelCompleteOverlay;

	public GameObject playButton;

	public void Reset()
	{
	}

	public GameObject tutorialSpeechBubble2;

}
