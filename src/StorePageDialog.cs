using UnityEngine;

/// <summary>
/// A dialog whose OK opens the game's page in the store: the rating prompt, which records the
/// version the player answered for, and the app update dialog.
/// </summary>
public class StorePageDialog : MonoBehaviour
{
	public bool recordsRating;

	void Start()
	{
		GetComponent<EMModalDialog>().buttonPressed += OnButtonPressed;
	}

	private void OnButtonPressed(EMModalDialog dialog, string buttonName)
	{
		if (recordsRating)
		{
			PlayerProgression playerProgression = EMGame.mainGame.GetComponent<GameData>().playerProgression;
			playerProgression.lastRatedVersion = EMGenericPluginInterface.AppVersion();
			playerProgression.levelsSinceAppVersionChange = 0;
			EMGame.mainGame.GetComponent<SaveManager>().Save();
		}
		if (buttonName.Equals("button_ok"))
		{
			Application.OpenURL("market://details?id=com.melrarex.rnlt");
		}
	}
}
