/*
 * Lazily created singleton that loads every EMSettingCollection under the EMSettings resources
 * path and indexes each one. A lookup takes the last collection holding the name and picks its pad
 * or tall variant when the screen ratio matches and that variant is non-empty, otherwise its base
 * string. The result is then converted, and a missing name yields the caller's default.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EMSettings
{
	private const int PlatformIPhone3 = 0;
	private const int PlatformIPad = 1;
	private const int PlatformIPhone4 = 2;

	// Singleton
	private static EMSettings mInstance = null;
	public static EMSettings instance
	{
		get
		{
			if(mInstance == null)
			{
				mInstance = new EMSettings();
			}
			
			return mInstance;
		}
	}

	private EMSettings()
	{
		// Collections keep the order LoadAll returns, and that order decides which one wins when
		// names repeat.
		EMSettingCollection[] collections = Resources.LoadAll<EMSettingCollection>("EMSettings");
		
		foreach(EMSettingCollection collection in collections)
		{
			collection.Optimize();
			
			mSettingCollections.Add(collection);
		}
	}
	
	private List<EMSettingCollection> mSettingCollections = new List<EMSettingCollection>();
	
	private EMSetting SettingWithName(string name)
	{
		// Get the newest value first
		for(int i = mSettingCollections.Count - 1; i >= 0; i--)
		{
			EMSettingCollection c = mSettingCollections[i];
			
			EMSetting s = c.SettingWithName(name);
			
			if(s != null)
			{
				return s;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// An override is used only when non-empty; otherwise baseValue is returned, even if it is
	/// empty.
	/// </summary>
	private string PlatformSpecificSetting(string name)
	{
		EMSetting s = SettingWithName(name);
		
		if(s != null)
		{
			int p = Platform();
			
			if(p == PlatformIPad && !string.IsNullOrEmpty(s.padValue))
			{
				return s.padValue;
			}
			else if(p == PlatformIPhone4 && !string.IsNullOrEmpty(s.tallValue))
			{
				return s.tallValue;
			}
			else
			{
				return s.baseValue;
			}
		}
		
		return null;
	}
	
	private int Platform()
	{
		// Divides the long side by the short side, so orientation does not matter. For example,
		// 960x640 gives 1.5 (PlatformIPhone3) and 1024x768 gives 1.333 (PlatformIPad). 1136x640
		// gives 1.775, which is within 0.01 of 16/9 (PlatformIPhone4).
		float ratio = (float)Mathf.Max(Screen.width, Screen.height) / (float)Mathf.Min(Screen.width, Screen.height);
		
		float epsilon = 0.01f;
		
		if(Mathf.Abs(ratio - 1.5f) < epsilon)
		{
			return PlatformIPhone3;
		}
		
		if(Mathf.Abs(ratio - 4.0f / 3.0f) < epsilon)
		{
			return PlatformIPad;
		}
		
		if(Mathf.Abs(ratio - 16.0f / 9.0f) < epsilon)
		{
			return PlatformIPhone4;
		}
		
		// Any other ratio, such as 1.6, falls back to the base value path.
		return PlatformIPhone3;
	}

	private void LogMissingSetting(string setting)
	{
	}
	
	public string StringValue(string setting, string defaultValue = null)
	{
		string stringValue = PlatformSpecificSetting(setting);
		
		if(stringValue == null)
		{
			LogMissingSetting(setting);
			
			return defaultValue;
		}
		
		return PlatformSpecificSetting(setting);
	}
	
	public float FloatValue(string setting, float defaultValue = 0.0f)
	{
		string stringValue = PlatformSpecificSetting(setting);
		
		if(stringValue == null)
		{
			LogMissingSetting(setting);
			return defaultValue;
		}
		
		// Settings are written with a dot, whatever the device's culture; malformed text throws
		// rather than returning the default.
		return float.Parse(stringValue, System.Globalization.CultureInfo.InvariantCulture);
	}
	
	public int IntValue(string setting, int defaultValue = 0)
	{
		string stringValue = PlatformSpecificSetting(setting);
		
		if(stringValue == null)
		{
			LogMissingSetting(setting);
			return defaultValue;
		}
		
		// Parsed with the current culture; text such as "1.5" throws FormatException instead of
		// returning the default.
		return int.Parse(stringValue);
	}
}
