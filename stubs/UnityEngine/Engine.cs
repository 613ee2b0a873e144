// Stand-in for the Unity engine: the host's part. It keeps the scene's objects, sends the lifecycle
// messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), runs coroutines and
// Invoke timers, destroys at the end of the frame, instantiates, loads scenes and delivers the
// messages of the Java side. A frame is 1/60 s; the player and the tests call Step to run one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Keeps its state in static lists (scene roots, the destroy queue, coroutines, Invoke timers,
	/// queued Java messages and WWW requests) that Step works through once per frame in a fixed
	/// order and that Reset empties between tests. Messages are called by name: FindMethod looks
	/// them up by reflection on the script's own classes and caches the result per type, name and
	/// argument count. Run catches any exception a message throws and adds it to errors instead of
	/// letting it escape.
	/// </summary>
	public static class Engine
	{
		internal static bool sBuildingAsset;

		private static readonly List<GameObject> sRoots = new List<GameObject>();
		private static readonly List<Object> sDestroyQueue = new List<Object>();
		private static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
		private static readonly List<InvokeEntry> sInvokes = new List<InvokeEntry>();
		private static readonly List<string[]> sMessages = new List<string[]>();
		private static readonly List<WWW> sRequests = new List<WWW>();
		private static readonly Dictionary<string, MethodInfo> sMethodCache = new Dictionary<string, MethodInfo>();
		private static string sPendingLevel;

		/// <summary>
		/// Folders that scenes are loaded from; the first holds the scenes that ship with the game.
		/// </summary>
		public static readonly List<string> sceneFolders = new List<string> { Path.Combine(AppContext.BaseDirectory, "Scenes") };

		/// <summary>
		/// Every line printed through Debug, for whoever listens (the tests).
		/// </summary>
		public static event Action<string> logged;

		/// <summary>
		/// The errors and exceptions logged since the last Reset.
		/// </summary>
		public static readonly List<string> errors = new List<string>();

		/// <summary>
		/// When false, Debug lines are not written to standard output (they still reach logged).
		/// </summary>
		public static bool printLog = true;

		private sealed class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public float time;
		}

		// ---- objects and scene membership ----

		internal static void AddRoot(GameObject go)
		{
			if (!sRoots.Contains(go)) sRoots.Add(go);
		}

		internal static void RemoveRoot(GameObject go) { sRoots.Remove(go); }

		public static IEnumerable<GameObject> AllObjects()
		{
			List<GameObject> all = new List<GameObject>();
			foreach (GameObject root in sRoots.ToArray()) Collect(root, all);
			return all;
		}

		private static void Collect(GameObject go, List<GameObject> all)
		{
			if (go.mDestroyed) return;
			all.Add(go);
			foreach (Transform child in go.transform.mChildren.ToArray()) Collect(child.gameObject, all);
		}

		public static IEnumerable<GameObject> AllActiveObjects()
		{
			return AllObjects().Where(go => go.activeInHierarchy);
		}

		/// <summary>
		/// The objects that a name or a path ("A/B", "/A/B" from a root) names, in scene order.
		/// </summary>
		public static List<GameObject> FindAll(string nameOrPath, bool includeInactive)
		{
			List<GameObject> found = new List<GameObject>();
			string[] parts = nameOrPath.Trim('/').Split('/');
			bool fromRoot = nameOrPath.StartsWith("/");
			foreach (GameObject go in AllObjects())
			{
				if (!includeInactive && !go.activeInHierarchy) continue;
				if (Matches(go.transform, parts, fromRoot)) found.Add(go);
			}
			return found;
		}

		private static bool Matches(Transform t, string[] parts, bool fromRoot)
		{
			for (int i = parts.Length - 1; i >= 0; i--)
			{
				if (t == null || t.name != parts[i]) return false;
				t = t.parent;
			}
			return !fromRoot || t == null;
		}

		// ---- components and lifecycle ----

		internal static Component CreateComponent(GameObject go, Type type, bool addRequired = true)
		{
			if (addRequired)
			{
				foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				{
					if (go.GetComponent(req.m_Type0) == null) CreateComponent(go, req.m_Type0);
				}
				if (type == typeof(ParticleSystem) && go.GetComponent<ParticleSystemRenderer>() == null)
				{
					CreateComponent(go, typeof(ParticleSystemRenderer));
				}
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.mGameObject = go;
			go.mComponents.Add(c);
			return c;
		}

		internal static void AwakeIfActive(Component c)
		{
			if (c.mAwoken || c.mDestroyed || !c.gameObject.activeInHierarchy) return;
			c.mAwoken = true;
			Behaviour b = c as Behaviour;
			if (c is MonoBehaviour) CallMessage(c, "Awake");
			if (b != null && b.mEnabled && !b.mDestroyed && b.gameObject.activeInHierarchy) CallMessage(c, "OnEnable");
		}

		/// <summary>
		/// Awake and OnEnable for every component of the trees, in order, once they are in the scene.
		/// </summary>
		internal static void AwakeTrees(IEnumerable<GameObject> roots)
		{
			List<Component> all = new List<Component>();
			foreach (GameObject root in roots)
			{
				List<GameObject> objects = new List<GameObject>();
				Collect(root, objects);
				foreach (GameObject go in objects) all.AddRange(go.mComponents);
			}
			foreach (Component c in all) AwakeIfActive(c);
		}

		internal static void SetActive(GameObject go, bool value)
		{
			if (go.mActiveSelf == value) return;
			if (!value)
			{
				List<Component> enabledBefore = ActiveComponents(go);
				go.mActiveSelf = false;
				foreach (Component c in enabledBefore)
				{
					if (c is MonoBehaviour mb) StopCoroutines(mb);
					if (c is Behaviour b && b.mEnabled && c.mAwoken) CallMessage(c, "OnDisable");
				}
			}
			else
			{
				go.mActiveSelf = true;
				foreach (Component c in ActiveComponents(go))
				{
					if (!c.mAwoken) AwakeIfActive(c);
					else if (c is Behaviour b && b.mEnabled) CallMessage(c, "OnEnable");
				}
			}
		}

		private static List<Component> ActiveComponents(GameObject go)
		{
			List<Component> list = new List<Component>();
			if (!go.activeInHierarchy) return list;
			List<GameObject> objects = new List<GameObject>();
			Collect(go, objects);
			foreach (GameObject o in objects)
			{
				if (o.activeInHierarchy) list.AddRange(o.mComponents.Where(c => !c.mDestroyed));
			}
			return list;
		}

		internal static void SetEnabled(Behaviour b, bool value)
		{
			if (b.mEnabled == value) return;
			b.mEnabled = value;
			if (b.mGameObject == null || b.mDestroyed || !b.gameObject.activeInHierarchy) return;
			if (!b.mAwoken) { AwakeIfActive(b); return; }
			CallMessage(b, value ? "OnEnable" : "OnDisable");
		}

		// ---- messages by name ----

		private static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			string key = type.FullName + "." + name + "/" + argCount;
			MethodInfo found;
			if (sMethodCache.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
				if (found != null) break;
			}
			sMethodCache[key] = found;
			return found;
		}

		internal static bool CallMessage(Component c, string name, params object[] args)
		{
			MethodInfo m = FindMethod(c.GetType(), name, args.Length);
			if (m == null) return false;
			Run(() => m.Invoke(c, args));
			return true;
		}

		/// <summary>
		/// Calls a method by name and returns what it returns; exceptions are logged, as Unity does.
		/// </summary>
		internal static object CallByName(MonoBehaviour owner, string name, object[] args)
		{
			MethodInfo m = FindMethod(owner.GetType(), name, args.Length);
			if (m == null)
			{
				ReportError("Error: " + owner.GetType().Name + " has no method " + name);
				return null;
			}
			object result = null;
			Run(() => result = m.Invoke(owner, args));
			return result;
		}

		private static void Run(Action action)
		{
			try
			{
				action();
			}
			catch (TargetInvocationException e)
			{
				ReportError("Exception: " + e.InnerException);
			}
			catch (Exception e)
			{
				ReportError("Exception: " + e);
			}
		}

		internal static bool SendMessage(GameObject go, string methodName, object value, bool requireReceiver)
		{
			bool received = false;
			foreach (Component c in go.mComponents.ToArray())
			{
				if (c.mDestroyed || !(c is MonoBehaviour)) continue;
				MethodInfo one = FindMethod(c.GetType(), methodName, 1);
				MethodInfo none = FindMethod(c.GetType(), methodName, 0);
				if (one != null && (value != null || none == null))
				{
					object arg = ConvertArgument(value, one.GetParameters()[0].ParameterType);
					Run(() => one.Invoke(c, new[] { arg }));
					received = true;
				}
				else if (none != null)
				{
					Run(() => none.Invoke(c, new object[0]));
					received = true;
				}
			}
			if (!received && requireReceiver)
			{
				ReportError("Error: SendMessage " + methodName + " has no receiver on " + go.name + "!");
			}
			return received;
		}

		private static object ConvertArgument(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value)) return value;
			string s = value.ToString();
			if (type == typeof(GameObject)) return FindAll(s, false).FirstOrDefault();
			if (type.IsEnum) return Enum.Parse(type, s);
			return Convert.ChangeType(s, type, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A message from the Java side, delivered to the named object at the start of the next frame.
		/// </summary>
		public static void QueueMessage(string objectName, string methodName, string message)
		{
			lock (sMessages) sMessages.Add(new[] { objectName, methodName, message });
		}

		private static void DeliverMessages()
		{
			string[][] messages;
			lock (sMessages)
			{
				messages = sMessages.ToArray();
				sMessages.Clear();
			}
			foreach (string[] m in messages)
			{
				GameObject target = GameObject.Find(m[0]);
				if (target == null) ReportError("Error: UnitySendMessage: object " + m[0] + " not found");
				else target.SendMessage(m[1], m[2]);
			}
		}

		// ---- coroutines and Invoke ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine { mRoutine = routine, mOwner = owner };
			if (routine == null) { co.mDone = true; return co; }
			sCoroutines.Add(co);
			Advance(co);
			return co;
		}

		private static void Advance(Coroutine co)
		{
			bool more = false;
			Run(() => more = co.mRoutine.MoveNext());
			if (!more)
			{
				co.mDone = true;
				sCoroutines.Remove(co);
				return;
			}
			object current = co.mRoutine.Current;
			co.mWaitingOn = null;
			co.mResumeFrame = Time.frameCount + 1;
			co.mResumeTime = 0;
			if (current is WaitForSeconds wait) co.mResumeTime = Time.time + wait.mSeconds;
			else if (current is Coroutine || current is WWW) co.mWaitingOn = current;
			else if (current is IEnumerator nested) co.mWaitingOn = StartCoroutine(co.mOwner, nested);
		}

		private static bool Ready(Coroutine co)
		{
			if (Time.frameCount < co.mResumeFrame) return false;
			if (co.mResumeTime > 0 && Time.time < co.mResumeTime) return false;
			if (co.mWaitingOn is Coroutine other) return other.mDone;
			if (co.mWaitingOn is WWW www) return www.isDone;
			return true;
		}

		private static void RunCoroutines()
		{
			foreach (Coroutine co in sCoroutines.ToArray())
			{
				if (co.mDone) continue;
				if (co.mOwner == null || !co.mOwner.gameObject.activeInHierarchy)
				{
					co.mDone = true;
					sCoroutines.Remove(co);
					continue;
				}
				if (Ready(co)) Advance(co);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in sCoroutines.ToArray())
			{
				if (ReferenceEquals(co.mOwner, owner))
				{
					co.mDone = true;
					sCoroutines.Remove(co);
				}
			}
		}

		internal static void Invoke(MonoBehaviour owner, string method, float delay)
		{
			sInvokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + delay });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			sInvokes.RemoveAll(e => ReferenceEquals(e.owner, owner) && (method == null || e.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return sInvokes.Any(e => ReferenceEquals(e.owner, owner) && e.method == method);
		}

		private static void RunInvokes()
		{
			foreach (InvokeEntry e in sInvokes.OrderBy(i => i.time).ToArray())
			{
				if (e.time > Time.time || !sInvokes.Contains(e)) continue;
				sInvokes.Remove(e);
				if (e.owner != null) CallByName(e.owner, e.method, new object[0]);
			}
		}

		// ---- destroy and instantiate ----

		internal static void Destroy(Object obj)
		{
			if (Object.IsNull(obj) || obj.mDestroyPending) return;
			if (obj is Transform)
			{
				ReportError("Error: Destroying the transform component is not permitted.");
				return;
			}
			obj.mDestroyPending = true;
			sDestroyQueue.Add(obj);
		}

		private static void DestroyNow(Object obj)
		{
			if (obj.mDestroyed) return;
			if (obj is GameObject go)
			{
				List<GameObject> objects = new List<GameObject>();
				Collect(go, objects);
				foreach (GameObject o in objects)
				{
					bool active = o.activeInHierarchy;
					foreach (Component c in o.mComponents.ToArray()) DestroyComponent(c, active);
				}
				foreach (GameObject o in objects) o.mDestroyed = true;
				if (go.transform.mParent != null) go.transform.mParent.mChildren.Remove(go.transform);
				sRoots.Remove(go);
			}
			else if (obj is Component c)
			{
				bool active = c.gameObject.activeInHierarchy;
				DestroyComponent(c, active);
				c.gameObject.mComponents.Remove(c);
			}
			else
			{
				obj.mDestroyed = true;
			}
		}

		private static void DestroyComponent(Component c, bool active)
		{
			if (c.mDestroyed) return;
			if (c is MonoBehaviour mb)
			{
				StopCoroutines(mb);
				CancelInvoke(mb, null);
			}
			if (c.mAwoken && c is Behaviour b)
			{
				if (active && b.mEnabled) CallMessage(c, "OnDisable");
				if (c is MonoBehaviour) CallMessage(c, "OnDestroy");
			}
			c.mDestroyed = true;
		}

		private static void ProcessDestroyQueue()
		{
			while (sDestroyQueue.Count > 0)
			{
				Object[] queue = sDestroyQueue.ToArray();
				sDestroyQueue.Clear();
				foreach (Object obj in queue) DestroyNow(obj);
			}
		}

		internal static Object Instantiate(Object original)
		{
			if (original is GameObject go)
			{
				GameObject clone = Clone(go, false);
				clone.name = go.name + "(Clone)";
				AwakeTrees(new[] { clone });
				return clone;
			}
			if (original is Component c)
			{
				GameObject clone = (GameObject)Instantiate(c.gameObject);
				return clone.GetComponent(c.GetType());
			}
			if (original is ScriptableObject so)
			{
				ScriptableObject copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
				foreach (FieldInfo f in SerializedFields(so.GetType())) f.SetValue(copy, CopyValue(f.GetValue(so), new Dictionary<Object, Object>()));
				copy.name = so.name + "(Clone)";
				return copy;
			}
			// Any other kind of Object comes back as the very same instance here, whereas Unity's
			// Instantiate returns a new copy of it.
			return original;
		}

		/// <summary>
		/// A copy of the tree with its components' serialized fields; references into the tree point
		/// at the copies. No lifecycle message is sent.
		/// </summary>
		internal static GameObject Clone(GameObject original, bool asAsset)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			bool wasBuilding = sBuildingAsset;
			sBuildingAsset = asAsset;
			GameObject clone;
			try
			{
				clone = CloneObject(original, null, map);
			}
			finally
			{
				sBuildingAsset = wasBuilding;
			}
			foreach (KeyValuePair<Object, Object> pair in map.ToArray())
			{
				if (!(pair.Key is Component src) || src is Transform) continue;
				Component dst = (Component)pair.Value;
				foreach (FieldInfo f in SerializedFields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map));
				if (src is Behaviour b) ((Behaviour)dst).mEnabled = b.mEnabled;
			}
			return clone;
		}

		private static GameObject CloneObject(GameObject original, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(original.name) { tag = original.tag, layer = original.layer };
			go.mActiveSelf = original.mActiveSelf;
			if (parent != null) go.transform.SetParent(parent, false);
			go.transform.localPosition = original.transform.localPosition;
			go.transform.localRotation = original.transform.localRotation;
			go.transform.localScale = original.transform.localScale;
			map[original] = go;
			map[original.transform] = go.transform;
			foreach (Component c in original.mComponents)
			{
				if (c is Transform || c.mDestroyed) continue;
				map[c] = CreateComponent(go, c.GetType(), false);
			}
			foreach (Transform child in original.transform.mChildren.ToArray())
			{
				if (!child.mDestroyed) CloneObject(child.gameObject, go.transform, map);
			}
			return go;
		}

		/// <summary>
		/// The fields that Unity serializes: public ones and those marked SerializeField, of the
		/// script's own classes (not the engine's base classes).
		/// </summary>
		internal static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized) continue;
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Dictionary<,>)) continue;
					yield return f;
				}
			}
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			// A null field stays null here, even when its type is a [Serializable] class; when
			// Unity clones such a field, its serializer fills in a new instance instead.
			if (value == null) return null;
			if (value is Object o)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			if (value is string || value.GetType().IsValueType) return value;
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) copy.Add(CopyValue(item, map));
				return copy;
			}
			// An object of a [Serializable] class is copied with every instance field, including
			// private and NonSerialized ones. Unity copies only the fields its serializer keeps.
			if (value.GetType().IsSerializable)
			{
				object copy = Activator.CreateInstance(value.GetType(), true);
				foreach (FieldInfo f in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					f.SetValue(copy, CopyValue(f.GetValue(value), map));
				}
				return copy;
			}
			return value;
		}

		// ---- scenes ----

		internal static string ScenePath(string name)
		{
			foreach (string folder in sceneFolders)
			{
				string path = Path.Combine(folder, name + ".json");
				if (File.Exists(path)) return path;
			}
			return null;
		}

		internal static void LoadLevel(string name)
		{
			if (ScenePath(name) == null)
			{
				ReportError("Error: Level '" + name + "' (-1) couldn't be loaded because it is not among the scenes of the build");
				return;
			}
			sPendingLevel = name;
		}

		private static void LoadPendingLevel()
		{
			string name = sPendingLevel;
			sPendingLevel = null;
			foreach (GameObject root in sRoots.ToArray())
			{
				if (!root.mPersistent) DestroyNow(root);
			}
			Application.loadedLevelName = name;
			List<GameObject> roots = Views.BuildScene(ScenePath(name));
			AwakeTrees(roots);
		}

		// ---- the host ----

		/// <summary>
		/// Loads the first scene, as the player does when it starts.
		/// </summary>
		public static void Start(string firstScene)
		{
			LoadLevel(firstScene);
			if (sPendingLevel != null) LoadPendingLevel();
		}

		/// <summary>
		/// One frame: the Java side's messages, Start, Update, Invoke timers, coroutines, animators,
		/// LateUpdate, then the destroys and the scene load asked for during the frame.
		/// </summary>
		public static void Step()
		{
			Time.frameCount++;
			Time.time += Time.deltaTime;
			Time.realtimeSinceStartup += Time.frameTime;
			DeliverMessages();

			// Step sends scripts only Start, Update and LateUpdate. FixedUpdate, which Unity calls
			// on its own fixed timestep, and OnGUI are not sent here.
			List<MonoBehaviour> behaviours = RunningBehaviours();
			foreach (MonoBehaviour b in behaviours)
			{
				if (!b.mStarted && IsRunning(b))
				{
					b.mStarted = true;
					CallMessage(b, "Start");
				}
			}
			foreach (MonoBehaviour b in behaviours)
			{
				if (b.mStarted && IsRunning(b)) CallMessage(b, "Update");
			}
			RunInvokes();
			RunCoroutines();
			foreach (GameObject go in AllActiveObjects())
			{
				foreach (Animator a in go.GetComponents<Animator>()) a.Advance(Time.deltaTime);
			}
			foreach (MonoBehaviour b in RunningBehaviours())
			{
				if (b.mStarted && IsRunning(b)) CallMessage(b, "LateUpdate");
			}
			ProcessDestroyQueue();
			if (sPendingLevel != null) LoadPendingLevel();
			Input.sTouches.Clear();
		}

		private static bool IsRunning(MonoBehaviour b)
		{
			return !b.mDestroyed && b.mEnabled && b.gameObject.activeInHierarchy;
		}

		private static List<MonoBehaviour> RunningBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in AllActiveObjects())
			{
				foreach (Component c in go.mComponents)
				{
					if (c is MonoBehaviour mb && IsRunning(mb)) list.Add(mb);
				}
			}
			return list;
		}

		public static void RunFrames(int frames)
		{
			for (int i = 0; i < frames; i++) Step();
		}

		/// <summary>
		/// Lets that much game time pass at 60 frames a second, whatever the time scale.
		/// </summary>
		public static void RunSeconds(float seconds)
		{
			RunFrames(Math.Max(1, (int)Math.Round(seconds * 60f)));
		}

		/// <summary>
		/// Sends OnApplicationPause to every running script, as the device does on leaving or
		/// returning to the app.
		/// </summary>
		public static void Pause(bool paused)
		{
			foreach (GameObject go in AllActiveObjects())
			{
				foreach (Component c in go.mComponents.ToArray())
				{
					if (c is MonoBehaviour mb && IsRunning(mb)) CallMessage(c, "OnApplicationPause", paused);
				}
			}
		}

		/// <summary>
		/// A touch that begins this frame, as a finger on the screen.
		/// </summary>
		public static void Touch()
		{
			// Step clears the touch at the end of the frame, so it is seen for one frame with
			// phase Began only. On a Unity device, a finger's touch goes on through Moved or
			// Stationary to Ended.
			Input.sTouches.Add(new Touch { phase = TouchPhase.Began });
		}

		internal static void TrackRequest(WWW request)
		{
			lock (sRequests) sRequests.Add(request);
		}

		/// <summary>
		/// Whether any WWW request is still under way.
		/// </summary>
		public static bool RequestsPending
		{
			get
			{
				lock (sRequests)
				{
					sRequests.RemoveAll(r => r.isDone);
					return sRequests.Count > 0;
				}
			}
		}

		public static void Print(string line)
		{
			if (printLog) Console.WriteLine(line);
			logged?.Invoke(line);
		}

		internal static void ReportError(string line)
		{
			errors.Add(line);
			Print(line);
		}

		/// <summary>
		/// Throws the whole world away: objects, coroutines, timers, messages, loaded resources and
		/// time, so that a test starts as a fresh launch does.
		/// </summary>
		public static void Reset()
		{
			foreach (GameObject root in sRoots.ToArray()) DestroyNow(root);
			sRoots.Clear();
			sDestroyQueue.Clear();
			sCoroutines.Clear();
			sInvokes.Clear();
			lock (sMessages) sMessages.Clear();
			sPendingLevel = null;
			errors.Clear();
			Views.ClearCache();
			Application.loadedLevelName = "";
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			Time.timeScale = 1f;
			Screen.width = 1136;
			Screen.height = 640;
			Time.time = 0;
			Time.frameCount = 0;
			Time.realtimeSinceStartup = 0;
			Input.sTouches.Clear();
		}
	}
}
