// Stand-in for Amazon GameCircle's Unity plug-in (GameCircleSocial): the social platform of Amazon
// devices, a plain one whose sign-in succeeds at once and whose reports are printed.
using UnityEngine.SocialPlatforms;

public class GameCircleSocial : PrintingSocialPlatform
{
	private static GameCircleSocial sInstance;

	private GameCircleSocial() : base("GameCircle") { }

	public static GameCircleSocial Instance
	{
		get
		{
			if (sInstance == null) sInstance = new GameCircleSocial();
			return sInstance;
		}
	}
}
