/*
 * Lets a Dictionary pass through EMSimpleSerializableObject's custom serialization: Serialize
 * splits the entries into parallel key and value lists stored under "keys" and "values", and
 * Deserialize pairs them back up by index.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

[Serializable]
public class EMSerializableDictionary<TKey, TValue> : EMSimpleSerializableObject {
	private Dictionary<TKey, TValue> mDictionary;

	public EMSerializableDictionary(Dictionary<TKey, TValue> original) {
		// Keeps a reference to the passed dictionary rather than a copy, so later changes to it
		// are what get serialized.
		mDictionary = original;
	}

	protected EMSerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context) {}

	public Dictionary<TKey, TValue> dictionary {
		get { return mDictionary; }
	}

	protected override void Serialize(SerializationInfo info) {
		List<TKey> keys = new List<TKey>();
		List<TValue> values = new List<TValue>();
		foreach (KeyValuePair<TKey, TValue> entry in mDictionary) {
			keys.Add(entry.Key);
			values.Add(entry.Value);
		}
		EMSerializableList<TKey> keysList = new EMSerializableList<TKey>(keys);
		EMSerializableList<TValue> valuesList = new EMSerializableList<TValue>(values);
		info.AddValue("keys", keysList);
		info.AddValue("values", valuesList);
	}

	protected override void Deserialize(SerializationInfo info) {
		EMSerializableList<TKey> keysList = GetComplexValueFromSerializationInfo<EMSerializableList<TKey>>("keys");
		EMSerializableList<TValue> valuesList = GetComplexValueFromSerializationInfo<EMSerializableList<TValue>>("values");
		// The dictionary is rebuilt only when both lists are present and their counts match;
		// otherwise mDictionary is not assigned here.
		if (keysList != null && valuesList != null && keysList.list != null && valuesList.list != null && keysList.list.Count == valuesList.list.Count) {
			mDictionary = new Dictionary<TKey, TValue>();
			for (int x = 0; x < keysList.list.Count; x++) {
				TKey key = keysList.list[x];
				TValue value = valuesList.list[x];
				// Indexer assignment lets a repeated key keep its last value instead of throwing.
				mDictionary[key] = value;
			}
		}
	}
}
