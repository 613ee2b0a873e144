/*
 * Converts dictionaries to and from lists of key-value pairs, and reads typed values out of a
 * SerializationInfo. A null input to either conversion gives back an empty collection rather than
 * null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

public class EMSerializationHelper {
	public static List<KeyValuePair<TKey,TValue>> GeneratePairListFromDictionary<TKey,TValue>(Dictionary<TKey,
		TValue> dictionary) {
		if (dictionary == null) {
			return new List<KeyValuePair<TKey,TValue>>();
		}
		List<KeyValuePair<TKey,TValue>> pairList = new List<KeyValuePair<TKey,TValue>>();
		foreach (TKey key in dictionary.Keys) {
			KeyValuePair<TKey,TValue> pair = new KeyValuePair<TKey,TValue>(key, dictionary[key]);
			pairList.Add(pair);
		}
		return pairList;
	}
	
	public static Dictionary<TKey,TValue> GenerateDictionaryFromPairList<TKey,TValue>(
		List<KeyValuePair<TKey,TValue>> pairs) {
		if (pairs == null) {
			return new Dictionary<TKey,TValue>();
		}
		Dictionary<TKey,TValue> dictionary = new Dictionary<TKey,TValue>();
		foreach (KeyValuePair<TKey,TValue> pair in pairs) {
			// Indexer assignment means a later pair with a repeated key overwrites the earlier one
			// instead of throwing, so [(a,1),(a,2)] gives {a:2}.
			dictionary[pair.Key] = pair.Value;
		}
		return dictionary;
	}
	
	public static T GetComplexValueFromSerializationInfo<T>(string name, SerializationInfo info) {
		T value = (T)info.GetValue(name, typeof(T)); 
		// Values that implement IDeserializationCallback are notified with a null sender right
		// after retrieval, so they can finish rebuilding their state before being returned.
		if (value is IDeserializationCallback) {
		    IDeserializationCallback callback = (IDeserializationCallback) value;
			callback.OnDeserialization(null);
		}
		return value;
	}	
}
