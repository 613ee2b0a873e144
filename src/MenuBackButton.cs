using UnityEngine;

/// <summary>
/// The back button of a menu that has no script of its own (credits, achievements): closes the top
/// menu.
/// </summary>
public class MenuBackButton : MonoBehaviour
{
	void OnClick()
	{
		SoundManager.mainSoundManager.PostEvent("playAccept");
		EMGame.mainGame.GetComponent<EMMenuStack>().GoBack();
	}
}
