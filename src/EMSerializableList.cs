/*
 * Wraps a List<T> for ISerializable formatters. The base class routes GetObjectData to Serialize,
 * which stores the count and then each item under its index ("0", "1", ...). It later calls
 * Deserialize to rebuild the list in the same order.
 */
using UnityEngine;
using System.Runtime.Serialization;
using System.Collections.Generic;

[System.Serializable]
public class EMSerializableList<T> : EMSimpleSerializableObject
{
	private List<T> mList;
	
	public EMSerializableList(List<T> original)
	{
		mList = original;
	}
	
	/// <summary>
	/// mList stays null here, so list returns null until deserialization finishes.
	/// </summary>
	protected EMSerializableList(SerializationInfo info, StreamingContext context) : base(info, context)
	{
	}
	
	public List<T> list
	{
		get
		{
			return mList;
		}
	}

	protected override void Serialize(SerializationInfo info)
	{
		info.AddValue("count", mList.Count);
		
		for(int i = 0; i < mList.Count; i++)
		{
			info.AddValue(i.ToString(), mList[i]);
		}
	}
	
	protected override void Deserialize(SerializationInfo info)
	{
		mList = new List<T>();
		
		int count = info.GetInt32("count");
		for(int i = 0; i < count; i++)
		{
			T item = GetComplexValueFromSerializationInfo<T>(i.ToString());
			
			mList.Add(item);
		}
	}
}
