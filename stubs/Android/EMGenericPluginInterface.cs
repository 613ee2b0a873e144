// Stand-in for the Java plug-in com.melrarex.rnlt.androidplugins.EMGenericPluginInterface
// (device facts and opening links). A plain stand-in: it answers as a Google Play phone.
using System.Globalization;

namespace com.melrarex.rnlt.androidplugins
{
	public static class EMGenericPluginInterface
	{
		/// <summary>
		/// 0: a Google Play device, not an Amazon one (the game compares the answer with 1).
		/// </summary>
		public static int IsAmazon()
		{
			return 0;
		}

		public static string DeviceClass()
		{
			return "Phone";
		}

		public static string OSVersion()
		{
			return "Android 14";
		}

		/// <summary>
		/// The device locale as Java's Locale.toString() writes it, e.g. "en_US".
		/// </summary>
		public static string Locale()
		{
			string name = CultureInfo.CurrentCulture.Name;
			if (string.IsNullOrEmpty(name))
			{
				return "en_US";
			}
			return name.Replace('-', '_');
		}

		/// <summary>
		/// No app on this device handles the scheme, so the backup address opens in the browser.
		/// </summary>
		public static void OpenURLWithAppIfPossibleOtherwiseOpenBackupInBrowser(string scheme, string backup)
		{
			UnityEngine.Debug.Log("No app on this device opens " + scheme + "; opening the browser");
			UnityEngine.Application.OpenURL(backup);
		}

		/// <summary>
		/// Android shows no badge on the app icon, so there is nothing to reset.
		/// </summary>
		public static void ResetBadge()
		{
		}
	}
}
