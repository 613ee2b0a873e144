using UnityEngine;

/*
 This script is simply for handling generic plugins.
 */
public class EMGenericPluginInterface : MonoBehaviour
{    
	private static void EMGenericPluginInterfaceOpenURLWithAppIfPossibleOtherwiseOpenBackupInBrowser(string scheme, string backup)
	{
#if UNITY_ANDROID
		using (AndroidJavaClass cls = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMGenericPluginInterface")) 
		{
			cls.CallStatic("OpenURLWithAppIfPossibleOtherwiseOpenBackupInBrowser", scheme, backup);
		}
#endif
		
	}

	private static int EMGenericPluginInterfaceIsOSVersionHighEnough( string testVersion )
    {
        return 1;
    }
	
	private static string EMGenericPluginInterfaceLocale()
	{
		using (AndroidJavaClass cls = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMGenericPluginInterface")) 
		{
			return cls.CallStatic<string>("Locale");
		}
	}

	private static string EMGenericPluginInterfaceOSVersion()
	{
		using (AndroidJavaClass cls = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMGenericPluginInterface")) 
		{
			return cls.CallStatic<string>("OSVersion");
		}
	}

	private static string EMGenericPluginInterfaceDeviceClass()
	{
		using (AndroidJavaClass cls = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMGenericPluginInterface")) 
		{
			return cls.CallStatic<string>("DeviceClass");
		}
	}
	
	private static string EMGenericPluginInterfaceAppVersion()
	{
        return "1.2";
	}

	private static void EMGenericPluginInterfaceResetBadge()
	{
#if UNITY_ANDROID
		using (AndroidJavaClass cls = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMGenericPluginInterface")) 
		{
			cls.CallStatic("ResetBadge");
		}
#endif
	}

	private static void EMGenericPluginInterfaceChangeKeyboardAutocapitalization(int capitalization)
	{
	}

	private static int EMGenericPluginInterfaceIsMusicPlaying()
	{
		return 0;
	}
	
    private static int EMGenericPluginInterfaceIsAmazon()
	{
		using (AndroidJavaClass cls = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMGenericPluginInterface")) 
		{
			return cls.CallStatic<int>("IsAmazon");
		}
	}

	public static void OpenURLWithAppIfPossibleOtherwiseOpenBackupInBrowser(string scheme, string backup)
	{
		EMGenericPluginInterfaceOpenURLWithAppIfPossibleOtherwiseOpenBackupInBrowser(scheme, backup);
	}
	
    public static bool IsOSVersionHighEnough(string testVersion)
    {
        return EMGenericPluginInterfaceIsOSVersionHighEnough(testVersion) != 0;
    }
	
	public static string Locale()
	{
		return EMGenericPluginInterfaceLocale();
	}
	
	public static string OSVersion()
	{
		return EMGenericPluginInterfaceOSVersion();
	}
	
	public static string DeviceClass()
	{
		return EMGenericPluginInterfaceDeviceClass();
	}
	
	public static string AppVersion()
	{
		return EMGenericPluginInterfaceAppVersion();
	}

	public static void ResetBadge()
	{
		EMGenericPluginInterfaceResetBadge();
	}

	public static void ChangeKeyboardAutocapitalization(int capitalization)
	{
		EMGenericPluginInterfaceChangeKeyboardAutocapitalization(capitalization);
	}
	
	public static bool IsDeviceMusicPlaying()
	{
		return EMGenericPluginInterfaceIsMusicPlaying() != 0;
	}
	
	public static bool IsAmazonDevice()
	{
		return EMGenericPluginInterfaceIsAmazon() == 1;
	}
}
