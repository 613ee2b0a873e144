/*
 * Holds a name and three integers (value, type and variant), which are set once by the constructor
 * and exposed only through read-only properties.
 */
using UnityEngine;

public class EMIAPServerProductInfo {
	
	private string mName;
	private int mValue;
	private int mType;
	private int mVariant;

	public EMIAPServerProductInfo(string name, int value, int type, int variant)
	{
		mName = name;
		mValue = value;
		mType = type;
		mVariant = variant;
	}

	public string name
	{
		get
		{
			return mName;
		}
	}
	
	public int value
	{
		get
		{
			return mValue;
		}
	}
	
	public int type
	{
		get
		{
			return mType;
		}
	}
	
	public int variant
	{
		get
		{
			return mVariant;
		}
	}
}
