/*
 * Records one store transaction. Its five properties are written to SerializationInfo under fixed
 * string keys and read back from it through the base class hooks, so transactions can be
 * binary-serialized into the saved IAP file.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

[Serializable]
public class EMIAPTransaction : EMSimpleSerializableObject
{
	public string transactionIdentifier { get; set; }
	public string productIdentifier { get; set; }
	public string transactionReceipt { get; set; }
	public bool purchased { get; set; }
	public string userId { get; set; }

	protected override void Serialize (SerializationInfo info)
	{
		info.AddValue("transactionIdentifier", transactionIdentifier);
		info.AddValue("productIdentifier", productIdentifier);
		info.AddValue("transactionReceipt", transactionReceipt);
		info.AddValue("purchased", purchased);
		info.AddValue("userId", userId);
	}
	
	/// <summary>
	/// Reads the same keys Serialize writes; renaming a key in only one method stops files that
	/// were already saved from loading.
	/// </summary>
	protected override void Deserialize (SerializationInfo info)
	{
		transactionIdentifier	= info.GetString("transactionIdentifier");
		productIdentifier		= info.GetString("productIdentifier");
		transactionReceipt		= info.GetString("transactionReceipt");
		purchased				= info.GetBoolean("purchased");
		userId					= info.GetString("userId");
	}
}
