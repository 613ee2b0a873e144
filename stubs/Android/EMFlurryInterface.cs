// Stand-in for the Java plug-in com.melrarex.rnlt.androidplugins.EMFlurryInterface (Flurry
// analytics). A plain stand-in: it sends nothing anywhere and prints one line for each call.
using System.Collections.Generic;
using System.Text;

namespace com.melrarex.rnlt.androidplugins
{
	/// <summary>
	/// Keeps complex-event parameters in a shared list, locked at each use, from
	/// BeginLoggingComplexEvent until FinalizeComplexEvent, which prints them in one line as
	/// key=value pairs inside braces, keeping duplicate keys, and then starts an empty list; the
	/// other calls only print.
	/// </summary>
	public static class EMFlurryInterface
	{
		private static readonly object sLock = new object();
		private static List<KeyValuePair<string, string>> sComplexEvent = new List<KeyValuePair<string, string>>();

		public static void StartSession(string appId)
		{
			UnityEngine.Debug.Log("Flurry: session started (" + appId + ")");
		}

		public static void LogEvent(string eventName)
		{
			UnityEngine.Debug.Log("Flurry: event " + eventName);
		}

		public static void BeginLoggingComplexEvent()
		{
			lock (sLock)
			{
				sComplexEvent = new List<KeyValuePair<string, string>>();
			}
			UnityEngine.Debug.Log("Flurry: begin event parameters");
		}

		public static void AddUserInfoToComplexEvent(string key, string value)
		{
			lock (sLock)
			{
				sComplexEvent.Add(new KeyValuePair<string, string>(key, value));
			}
			UnityEngine.Debug.Log("Flurry: event parameter " + key + " = " + value);
		}

		/// <summary>
		/// Logs the event with the parameters collected since BeginLoggingComplexEvent.
		/// </summary>
		public static void FinalizeComplexEvent(string eventName)
		{
			StringBuilder line = new StringBuilder("Flurry: event " + eventName + " {");
			lock (sLock)
			{
				for (int i = 0; i < sComplexEvent.Count; i++)
				{
					if (i > 0) line.Append(", ");
					line.Append(sComplexEvent[i].Key).Append('=').Append(sComplexEvent[i].Value);
				}
				sComplexEvent = new List<KeyValuePair<string, string>>();
			}
			line.Append('}');
			UnityEngine.Debug.Log(line.ToString());
		}

		public static void EndSession()
		{
			UnityEngine.Debug.Log("Flurry: session ended");
		}
	}
}
