using UnityEngine;

/// <summary>
/// The back button of the credits and achievements menus: closes the top menu.
/// </summary>
public class MenuBackButton : MonoBehaviour
{
	void OnClick()
	{
		SoundManager.mainSoundManager.PostEvent("playAccept");
		EMGame.mainGame.GetComponent<EMMenuStack>().GoBack();
	}
}
