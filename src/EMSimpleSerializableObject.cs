/*
 * Base for ISerializable types that write their fields in Serialize and read them back in
 * Deserialize. The deserialization constructor only keeps the SerializationInfo. Reading waits for
 * OnDeserialization, which the formatter calls after the whole object graph exists.
 */
using UnityEngine;
using System.Runtime.Serialization;

public abstract class EMSimpleSerializableObject : IDeserializationCallback, ISerializable
{
	protected abstract void Serialize(SerializationInfo info);
	protected abstract void Deserialize(SerializationInfo info);
	
	public EMSimpleSerializableObject()
	{
	}
	
	protected EMSimpleSerializableObject(SerializationInfo info, StreamingContext context)
	{
		mSerializationInfo = info;
	}
	
	void IDeserializationCallback.OnDeserialization (object sender)
	{
		// Guards against a second callback, so Deserialize runs once per instance.
		if(mHasBeenDeserialized)
		{
			return;
		}
		
		mHasBeenDeserialized = true;
		
		Deserialize(mSerializationInfo);
	}
	
	protected T GetComplexValueFromSerializationInfo<T>(string name)
	{
		return EMSerializationHelper.GetComplexValueFromSerializationInfo<T>(name, mSerializationInfo);
	}
	
	public void GetObjectData (SerializationInfo info, StreamingContext context)
	{
		Serialize(info);
	}
	
	/// <summary>
	/// Linear scan of the entries using case-sensitive string Equals; no values are read.
	/// </summary>
	public bool SerializationInfoKeyExists(SerializationInfo info, string key)
	{
		SerializationInfoEnumerator e = info.GetEnumerator();
		
		while(e.MoveNext())
		{
			if(e.Name.Equals(key))
			{
				return true;
			}
		}
		
		return false;
	}
	
	private bool mHasBeenDeserialized;
	
	private SerializationInfo mSerializationInfo;
}
