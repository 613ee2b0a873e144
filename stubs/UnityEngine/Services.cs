// Stand-in for the Unity engine: time, application, debug log, screen, input, player prefs,
// resources, coroutine instructions, the WWW request and the attributes that the game's scripts use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, WP8Player = 26 }

	public enum SystemLanguage { Chinese = 6, Dutch = 9, English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Spanish = 34 }

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { None = 0, S = 115 }

	public static class Time
	{
		public const float frameTime = 1f / 60f;

		public static float timeScale { get; set; } = 1f;
		/// <summary>
		/// Each frame counts as exactly 1/60 second times timeScale, so deltaTime is 1/60 at scale
		/// 1 and 0 when paused, and unscaledDeltaTime is always 1/60; Unity measures the real
		/// length of each frame instead.
		/// </summary>
		public static float deltaTime { get { return frameTime * timeScale; } }
		public static float unscaledDeltaTime { get { return frameTime; } }
		public static float fixedDeltaTime { get { return 0.02f; } }
		public static float time { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public static class Application
	{
		private static string sPersistentDataPath;

		public static int targetFrameRate { get; set; } = 60;
		/// <summary>
		/// Always reports Android here, and the next line always reports English, whatever machine
		/// runs this stub, while Unity reports the real platform and device language.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static string loadedLevelName { get; internal set; } = "";

		/// <summary>
		/// The host may take the network away (NotReachable) to try the game offline.
		/// </summary>
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>
		/// The save folder: the one the host sets, else PERSISTENT_DATA_PATH, else "savedata" in the
		/// working folder.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				if (sPersistentDataPath == null)
				{
					string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
					sPersistentDataPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "savedata" : path);
				}
				Directory.CreateDirectory(sPersistentDataPath);
				return sPersistentDataPath;
			}
			set { sPersistentDataPath = value; }
		}

		public static void LoadLevel(string name) { Engine.LoadLevel(name); }

		/// <summary>
		/// Only writes the address to the log; Unity opens it in the system browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
	}

	public static class Debug
	{
		public static void Log(object message) { Engine.Print(message == null ? "Null" : message.ToString()); }
		public static void LogWarning(object message) { Engine.Print("Warning: " + message); }
		public static void LogError(object message) { Engine.ReportError("Error: " + message); }
		public static void LogException(Exception e) { Engine.ReportError("Exception: " + e); }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1136 by 640 unless the host changes them, whereas in Unity these are read-only
		/// properties that give the real screen size.
		/// </summary>
		public static int width = 1136;
		public static int height = 640;
	}

	public struct Touch
	{
		public TouchPhase phase { get; set; }
		public Vector2 position { get; set; }
	}

	public static class Input
	{
		internal static readonly List<Touch> sTouches = new List<Touch>();

		public static int touchCount { get { return sTouches.Count; } }
		public static Touch GetTouch(int index) { return sTouches[index]; }
		public static bool GetKeyUp(KeyCode key) { return false; } // a phone has no keys
	}

	public static class PlayerPrefs
	{
		// Nothing in the game sets a float, so each key answers its default.
		public static float GetFloat(string key, float defaultValue = 0f) { return defaultValue; }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in Android phone"; } }
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; private set; }
		public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(text); } }
	}

	public static class Resources
	{
		public static Object Load(string path) { return Views.LoadResource(path, null); }
		public static Object Load(string path, Type type) { return Views.LoadResource(path, type); }
		public static T Load<T>(string path) where T : Object { return Views.LoadResource(path, typeof(T)) as T; }
		public static T[] LoadAll<T>(string path) where T : Object { return Views.LoadAllResources<T>(path); }
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal System.Collections.IEnumerator mRoutine;
		internal MonoBehaviour mOwner;
		internal bool mDone;
		internal object mWaitingOn;
		internal float mResumeTime;
		internal int mResumeFrame;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float mSeconds;
		public WaitForSeconds(float seconds) { mSeconds = seconds; }
	}

	/// <summary>
	/// A real HTTP request, made in the background; a coroutine that yields it resumes once it is done.
	/// </summary>
	public sealed class WWW : IDisposable
	{
		private static readonly HttpClient sClient = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
		private readonly Task mTask;

		public WWW(string url, byte[] postData)
		{
			this.url = url;
			mTask = Task.Run(async () =>
			{
				try
				{
					ByteArrayContent content = new ByteArrayContent(postData ?? new byte[0]);
					content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
					using (HttpResponseMessage response = await sClient.PostAsync(url, content))
					{
						bytes = await response.Content.ReadAsByteArrayAsync();
						if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
				catch (Exception e)
				{
					error = e.InnerException != null ? e.InnerException.Message : e.Message;
				}
			});
			Engine.TrackRequest(this);
		}

		public string url { get; private set; }
		public bool isDone { get { return mTask.IsCompleted; } }
		public string error { get; private set; }
		public byte[] bytes { get; private set; } = new byte[0];
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }

		/// <summary>
		/// Does nothing, so a request still in flight keeps running, whereas Unity's Dispose aborts
		/// it.
		/// </summary>
		public void Dispose() { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}
}
