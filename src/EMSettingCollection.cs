/*
 * Asset holding a list of settings, indexed by name for lookup once Optimize has run.
 */
using System.Collections.Generic;
using UnityEngine;

public class EMSettingCollection : ScriptableObject
{
	public List<EMSetting> settings = new List<EMSetting>();
	
	/// <summary>
	/// Rebuilds the index. A duplicate name makes Dictionary.Add throw, and lookups made before
	/// this call find nothing.
	/// </summary>
	public void Optimize()
	{
		mSettingsDictionary.Clear();
		
		foreach(EMSetting setting in settings)
		{
			mSettingsDictionary.Add(setting.name, setting);
		}
	}
	
	private Dictionary<string,EMSetting> mSettingsDictionary = new Dictionary<string, EMSetting>();
	
	public EMSetting SettingWithName(string name)
	{
		if(mSettingsDictionary.ContainsKey(name))
		{
			return mSettingsDictionary[name];
		}
		
		return null;
	}
}
