/*
 * One named setting: a base string plus optional pad and tall overrides.
 */
using System;

[Serializable]
public class EMSetting
{
	public string name;
	public string baseValue;
	public string padValue;
	public string tallValue;
}
