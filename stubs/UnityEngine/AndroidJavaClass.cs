// Stand-in for the Unity engine's bridge to Java (AndroidJavaClass) and for the Java side's
// com.unity3d.player.UnityPlayer.UnitySendMessage. A Java class name is the full name of a C#
// class in the stand-ins for the Android plug-ins (stubs/Android); each static call goes to its
// static method of the same name, and a method that the stand-in does not have answers the
// default value (null, 0, false).
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class AndroidJavaClass : IDisposable
	{
		private const string PluginAssembly = "Android";
		private readonly Type mType;

		public AndroidJavaClass(string className)
		{
			mType = FindType(className);
		}

		private static Type FindType(string className)
		{
			try
			{
				Assembly.Load(PluginAssembly);
			}
			catch (Exception)
			{
			}
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = assembly.GetType(className, false);
				if (t != null) return t;
			}
			return null;
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Call(methodName, args);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			object result = Call(methodName, args);
			return result == null ? default(T) : (T)Convert.ChangeType(result, typeof(T));
		}

		private object Call(string methodName, object[] args)
		{
			if (mType == null) return null;
			MethodInfo method = mType.GetMethods(BindingFlags.Public | BindingFlags.Static)
				.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
			if (method == null) return null;
			try
			{
				return method.Invoke(null, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		public void Dispose() { }
	}
}

namespace com.unity3d.player
{
	public static class UnityPlayer
	{
		/// <summary>
		/// As the Java side does: the message reaches the named object at the start of the next frame.
		/// </summary>
		public static void UnitySendMessage(string objectName, string methodName, string message)
		{
			UnityEngine.Engine.QueueMessage(objectName, methodName, message);
		}
	}
}
