using UnityEngine;

/// <summary>
/// Holds the player's progression on the main game object; SaveManager replaces it when a save is
/// loaded.
/// </summary>
public class GameData : MonoBehaviour
{
	private PlayerProgression mPlayerProgression;

	public PlayerProgression playerProgression
	{
		get
		{
			if (mPlayerProgression == null)
			{
				mPlayerProgression = new PlayerProgression();
			}
			return mPlayerProgression;
		}
		set { mPlayerProgression = value; }
	}
}
