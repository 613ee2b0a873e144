// Stand-in for the Java plug-in com.melrarex.rnlt.androidplugins.EMSharedPreferencesInterface
// (Android shared preferences). A plain stand-in: the preferences live on the device, in the file
// shared_prefs.txt in Application.persistentDataPath, one key=value line each (both escaped with
// Uri.EscapeDataString), and survive restarts. The file is read on each call, because the folder
// may change between devices.
using System;
using System.Collections.Generic;
using System.IO;

namespace com.melrarex.rnlt.androidplugins
{
	public static class EMSharedPreferencesInterface
	{
		private const string FileName = "shared_prefs.txt";
		private static readonly object sLock = new object();

		/// <summary>
		/// The stored value, or null when the key has none (as getString(key, null) answers).
		/// </summary>
		public static string GetSharedPreference(string key)
		{
			if (key == null)
			{
				return null;
			}
			lock (sLock)
			{
				string value;
				return Read(PrefsPath()).TryGetValue(key, out value) ? value : null;
			}
		}

		/// <summary>
		/// Stores the value; a null value removes the key.
		/// </summary>
		public static void SetSharedPreference(string key, string value)
		{
			if (key == null)
			{
				return;
			}
			lock (sLock)
			{
				string path = PrefsPath();
				Dictionary<string, string> prefs = Read(path);
				if (value == null)
				{
					if (!prefs.Remove(key)) return;
				}
				else
				{
					prefs[key] = value;
				}
				Write(path, prefs);
			}
		}

		private static string PrefsPath()
		{
			return Path.Combine(UnityEngine.Application.persistentDataPath, FileName);
		}

		private static Dictionary<string, string> Read(string path)
		{
			Dictionary<string, string> prefs = new Dictionary<string, string>();
			if (!File.Exists(path))
			{
				return prefs;
			}
			foreach (string line in File.ReadAllLines(path))
			{
				int equals = line.IndexOf('=');
				if (equals <= 0) continue;
				prefs[Uri.UnescapeDataString(line.Substring(0, equals))] = Uri.UnescapeDataString(line.Substring(equals + 1));
			}
			return prefs;
		}

		private static void Write(string path, Dictionary<string, string> prefs)
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> pref in prefs)
			{
				lines.Add(Uri.EscapeDataString(pref.Key) + "=" + Uri.EscapeDataString(pref.Value));
			}
			string temp = path + ".tmp";
			File.WriteAllLines(temp, lines);
			File.Move(temp, path, true);
		}
	}
}
