// Stand-in for Google Play Games for Unity (GooglePlayGames.PlayGamesPlatform): activating it makes
// it Unity's social platform, a plain one whose sign-in succeeds at once and whose reports are
// printed.
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : PrintingSocialPlatform
	{
		private static PlayGamesPlatform sInstance;

		private PlayGamesPlatform() : base("Google Play Games") { }

		/// <summary>
		/// Makes Google Play Games the platform behind UnityEngine.Social, and returns it.
		/// </summary>
		public static PlayGamesPlatform Activate()
		{
			if (sInstance == null) sInstance = new PlayGamesPlatform();
			Social.Active = sInstance;
			return sInstance;
		}
	}
}
