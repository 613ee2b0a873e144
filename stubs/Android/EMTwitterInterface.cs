// Stand-in for the Java plug-in com.melrarex.rnlt.androidplugins.EMTwitterInterface (posting a
// tweet). A plain stand-in: this device has no Twitter app.
namespace com.melrarex.rnlt.androidplugins
{
	public static class EMTwitterInterface
	{
		/// <summary>
		/// 0: the tweet could not be posted (ShowTwitterDialog reads nonzero as shown).
		/// </summary>
		public static int PostTweet(string text)
		{
			UnityEngine.Debug.Log("no Twitter app on this device");
			return 0;
		}
	}
}
