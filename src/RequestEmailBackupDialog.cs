/*
 * Listens to its modal dialog's buttons from Start; only button_ok plays the accept sound and
 * opens the email backup menu, and other buttons are ignored here.
 */
using System;
using UnityEngine;

public class RequestEmailBackupDialog : MonoBehaviour
{
	void Start ()
	{
    GetComponent<EMModalDialog>().buttonPressed += OnButtonPressed;
	}
  
  private void OnButtonPressed(EMModalDialog dialog, string buttonName)
  {
    if ( buttonName.Equals("button_ok") )
    {
      SoundManager.mainSoundManager.PostEvent("playAccept");

      EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("EmailBackupMenu",0f);   
    }
  }
}
