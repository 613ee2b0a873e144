using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LobbyMenu : MonoBehaviour
{
	public void ScrollToChapter(int chapter)
	{
	}

}
