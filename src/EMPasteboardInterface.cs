/*
 * Stores and reads named string values through static calls on an Android Java shared-preferences
 * class. The two public statics forward their arguments unchanged to private wrappers. Each
 * wrapper opens a new AndroidJavaClass handle and disposes it after the single call.
 */
using UnityEngine;

public class EMPasteboardInterface : MonoBehaviour {
	/// <summary>
	/// Returns whatever string the Java GetSharedPreference call yields for the given name.
	/// </summary>
	private static string EMPasteboardInterfaceGetValueWithName(string pasteboardName) {
		using (var nativeInterfaceClass = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMSharedPreferencesInterface")) {
			return nativeInterfaceClass.CallStatic<string>("GetSharedPreference", pasteboardName);
		}
	}
	
	private static void EMPasteboardInterfaceSetValue(string pasteboardName, string value) {
		using (var nativeInterfaceClass = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMSharedPreferencesInterface")) {
			nativeInterfaceClass.CallStatic("SetSharedPreference", pasteboardName, value);
		}
	}
	
	public static string GetValueFromPasteboard(string pasteboardName) {
		return(EMPasteboardInterfaceGetValueWithName(pasteboardName));
	}
	
	public static void SetValue(string pasteboardName, string value) {
		EMPasteboardInterfaceSetValue(pasteboardName, value);
	}
}
