using UnityEngine;
using System.Collections.Generic;

public class EMFlurryInterface : MonoBehaviour
{
	private static void EMFlurryInterfaceStartSession(string appId)
	{
#if UNITY_ANDROID		
		using (AndroidJavaClass cls = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMFlurryInterface")) 
		{
			cls.CallStatic("StartSession", appId);
		}
#endif
	}

    private static void EMFlurryInterfaceLogEvent(string eventName)
    {
#if UNITY_ANDROID
		using (AndroidJavaClass cls = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMFlurryInterface")) 
		{
			cls.CallStatic("LogEvent", eventName);
		}
#endif
    }

    private static void EMFlurryInterfaceBeginLoggingComplexEvent()
    {
#if UNITY_ANDROID
		using (AndroidJavaClass cls = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMFlurryInterface")) 
		{
			cls.CallStatic("BeginLoggingComplexEvent");
		}
#endif
    }

    private static void EMFlurryInterfaceAddUserInfoToComplexEvent(string key, string value)
    {
#if UNITY_ANDROID
		using (AndroidJavaClass cls = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMFlurryInterface")) 
		{
			cls.CallStatic("AddUserInfoToComplexEvent", key, value);
		}
#endif
    }

    private static void EMFlurryInterfaceFinalizeComplexEvent(string eventName)
    {
#if UNITY_ANDROID
		using (AndroidJavaClass cls = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMFlurryInterface")) 
		{
			cls.CallStatic("FinalizeComplexEvent", eventName);
		}
#endif
    }
	
	
	private static void EMFlurryInterfaceEndSession()
    {
#if UNITY_ANDROID
		using (AndroidJavaClass cls = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMFlurryInterface")) 
		{
			cls.CallStatic("EndSession");
		}
#endif
    }

    public static void StartSession(string appId)
    {
        EMFlurryInterfaceStartSession(appId);
    }

    public static void LogEvent(string eventName)
    {
        EMFlurryInterfaceLogEvent(eventName);
    }
    
    public static void LogEvent(string eventName, Dictionary<string, string> userInfo)
    {
        EMFlurryInterfaceBeginLoggingComplexEvent();
        foreach (var key in userInfo.Keys)
        {
            var val = userInfo[key];
            EMFlurryInterfaceAddUserInfoToComplexEvent(key, val);
        }
        EMFlurryInterfaceFinalizeComplexEvent(eventName);
    }
	
	public static void EndSession() {
		EMFlurryInterfaceEndSession();
	}
}
