/*
 * Bridges the game to an Android Java in-app purchase plugin. Public methods forward product
 * requests, purchases, restores and validations through static AndroidJavaClass calls, and private
 * string-taking methods turn JSON replies into EMIAPProduct lists or EMIAPTransaction objects and
 * raise the matching events. Purchased and restored transactions are held in one static list
 * shared by all instances, and after each change the whole list is written to a binary file under
 * the persistent data path. Awake publishes the instance as mainIAPInterface, then Start runs
 * setup, which reloads that file.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using Facebook.MiniJSON;

public class EMIAPInterface : MonoBehaviour {

	public delegate void EMIAPProductRequestFinished(List<EMIAPProduct> products);
	public event EMIAPProductRequestFinished productRequestFinished;

	public delegate void EMIAPProductRequestFailed();
	public event EMIAPProductRequestFailed productRequestFailed;

	public delegate void EMIAPProductPurchased(EMIAPTransaction transaction);
	public event EMIAPProductPurchased productPurchased;

	public delegate void EMIAPProductPurchaseFailed(EMIAPTransaction transaction);
	public event EMIAPProductPurchaseFailed productPurchaseFailed;

	public delegate void EMIAPProductRestored(EMIAPTransaction transaction);
	public event EMIAPProductRestored productRestored;

	/// <summary>
	/// Shared by every instance and by the static helpers; Load may swap in a different list
	/// object, so don't keep a reference to it.
	/// </summary>
	private static List<EMIAPTransaction> mInProgressTransactions = new List<EMIAPTransaction>();

	private static EMIAPInterface mMainIAPInterface = null;

	public static EMIAPInterface mainIAPInterface
	{
		get
		{
			return mMainIAPInterface;
		}
	}

	private void Awake()
	{
		// A later Awake on another instance overwrites this, so mainIAPInterface points at the
		// most recently awoken one, and it stays null until one has awoken.
		mMainIAPInterface = this;
	}

	//Android
	private static void EMIAPInterfaceSetup(string gameObjectName)
	{
		using(AndroidJavaClass jClass = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMIAPInterface")){
			jClass.CallStatic ("Setup", gameObjectName);
		}

		// Runs after the Java Setup call; a load failure is only logged and leaves the current
		// list in place.
		EMIAPInterfaceLoad();
	}

	private void Start()
	{
		EMIAPInterfaceSetup(this.gameObject.name);
	}

	//Android
	private static bool EMIAPInterfaceCanMakePayments()
	{
		bool value = false;
		using(AndroidJavaClass jClass = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMIAPInterface")){
			value = jClass.CallStatic<bool>("CanMakePayments");
		}
		return value;
	}

	public bool CanMakePayments()
	{
		return EMIAPInterfaceCanMakePayments();
	}

	//Android
	private static void EMIAPInterfaceRequestProducts(string productIds)
	{
		using(AndroidJavaClass jClass = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMIAPInterface")){
			jClass.CallStatic("RequestProducts", productIds);
		}
	}

	public void RequestProducts(List<string> productIds)
	{
		// Ids are joined with single spaces, e.g. ["gems","coins"] becomes "gems coins"; an empty
		// list sends an empty string and a null list throws.
		EMIAPInterfaceRequestProducts(string.Join (" ", productIds.ToArray()));
	}

	//Android
	private static void EMIAPInterfacePurchase(string productId)
	{
		using(AndroidJavaClass jClass = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMIAPInterface")){
			jClass.CallStatic("Purchase", productId);
		}
	}

	public void Purchase(EMIAPProduct product)
	{
		EMIAPInterfacePurchase(product.productIdentifier);
	}

	//Android
	private static void EMIAPInterfaceValidateTransaction(string transactionId)
	{
		EMIAPTransaction t = mInProgressTransactions.Find(i => i.transactionIdentifier.Equals(transactionId));

		// The receipt goes to Java only when a matching entry with a receipt exists; the removal
		// and save below run either way.
		if( t != null && t.transactionReceipt != null )
		{
			string purchaseReceipt = t.transactionReceipt;

			using(AndroidJavaClass jClass = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMIAPInterface"))
			{
				jClass.CallStatic("ValidateTransaction", purchaseReceipt);
			}
		}
		

		// Removes every entry with this id, including duplicates from repeated purchase or restore
		// callbacks, then rewrites the file.
		mInProgressTransactions.RemoveAll(i => i.transactionIdentifier.Equals(transactionId));

		EMIAPInterfaceSave();
	}

	public void ValidatePurchase(string transactionId)
	{
		EMIAPInterfaceValidateTransaction(transactionId);
	}

	//Android
	private static bool EMIAPInterfaceIsPurchaseInProgress()
	{
		bool value = false;
		using(AndroidJavaClass jClass = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMIAPInterface")){
			value = jClass.CallStatic<bool>("IsPurchaseInProgress");
		}
		return value;
	}
	
	public bool IsPurchaseInProgress()
	{
		return EMIAPInterfaceIsPurchaseInProgress();
	}

	//Android
	private static EMIAPTransaction EMIAPInterfaceTransactionById(string transactionId)
	{
		return mInProgressTransactions.Find(i => i.transactionIdentifier.Equals(transactionId));
	}

	//Android
	private static void EMIAPInterfaceRestoreTransactions()
	{
		using(AndroidJavaClass jClass = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMIAPInterface")){
			jClass.CallStatic("RestorePurchases");
		}
	}

	public void RestoreTransactions()
	{
		EMIAPInterfaceRestoreTransactions();
	}

	private static void EMIAPInterfaceAddInProgressTransaction(EMIAPTransaction transaction)
	{
		mInProgressTransactions.Add(transaction);

		EMIAPInterfaceSave();
	}

	/// <summary>
	/// A missing key leaves its property at the default (null, or false for purchased), and
	/// purchased is true only for the exact string "yes", so "Yes" or "true" give false. A null
	/// dictionary, as when dataStr isn't a JSON object, throws at ContainsKey.
	/// </summary>
	private EMIAPTransaction TransactionFromSerializedDictionary(Dictionary<string, object> dictionary)
	{
		EMIAPTransaction t = new EMIAPTransaction();

		if( dictionary.ContainsKey("transactionIdentifier") )
			t.transactionIdentifier	= (string)dictionary["transactionIdentifier"];
		
		if( dictionary.ContainsKey("productIdentifier") )
			t.productIdentifier	= (string)dictionary["productIdentifier"];
		
		if( dictionary.ContainsKey("transactionReceipt") )
			t.transactionReceipt = (string)dictionary["transactionReceipt"];
		
		if( dictionary.ContainsKey("purchased") )
			t.purchased = ((string)dictionary["purchased"]).Equals("yes") ? true : false;

		if( dictionary.ContainsKey("userId") )
			t.userId = (string)dictionary["userId"];

		return t;		
	}

	public EMIAPTransaction TransactionById(string transactionId)
	{
		return EMIAPInterfaceTransactionById(transactionId);
	}

	private static void EMIAPInterfaceSave()
	{
		Debug.Log("Saving IAP data...");

		FileStream file = null;

		try
		{
			// FileMode.Create truncates any earlier file, so each save replaces it with the
			// current list; errors are logged and not rethrown.
			using( file = new FileStream(Application.persistentDataPath + "/iapdata", FileMode.Create, FileAccess.Write, FileShare.None)) {
				EMSerializableList<EMIAPTransaction> serializableInProgressTransactions = new EMSerializableList<EMIAPTransaction>(mInProgressTransactions);
				
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Serialize(file, serializableInProgressTransactions);
				file.Close();
				Debug.Log("Success!");
			}
		}
		catch( Exception e )
		{
			Debug.Log("Failure: " + e.Message);
		}
	}

	private static void EMIAPInterfaceLoad()
	{
		Debug.Log("Loading IAP data...");

		FileStream file = null;
		
		try
		{
			// OpenOrCreate makes an empty file on first run; deserializing an empty stream throws,
			// which is caught, so the in-memory list stays as it was.
			using( file = new FileStream(Application.persistentDataPath + "/iapdata", FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read) ) {
				BinaryFormatter formatter = new BinaryFormatter();
				EMSerializableList<EMIAPTransaction> serializableInProgressTransactions = (EMSerializableList<EMIAPTransaction>)formatter.Deserialize(file);
				
				if( serializableInProgressTransactions != null && serializableInProgressTransactions.list != null)
				mInProgressTransactions = serializableInProgressTransactions.list;
				
				file.Close();
				Debug.Log("Success!");
			}
		}
		catch( Exception e )
		{
			Debug.Log("Failure: " + e.Message);
		}

	}
	
	private void EMIAPInterfaceOnProductRequestFinished(string dataStr)
	{
		List<EMIAPProduct> products = new List<EMIAPProduct>();

		// Expects a JSON array of objects, each holding the four string keys below; a missing key
		// throws, and an empty array raises the event with an empty list.
		List<object> productList = Json.Deserialize(dataStr) as List<object>;
		for( int i = 0; i < productList.Count; i++)
		{
			Dictionary<string, object> dict = (Dictionary<string, object>) productList[i];

			EMIAPProduct prod = new EMIAPProduct();

			prod.productIdentifier = (string)dict["productIdentifier"];
			prod.localizedDescription = (string)dict["localizedDescription"];
			prod.localizedTitle = (string)dict["localizedTitle"];
			prod.localizedPrice = (string)dict["localizedPrice"];
			
			products.Add(prod);
		}

		if( productRequestFinished != null )
		{
			productRequestFinished(products);
		}
	}

	private void EMIAPInterfaceOnProductRequestFailed(string dataStr)
	{
		if( productRequestFailed != null )
		{
			productRequestFailed();
		}
	}

	private void EMIAPInterfaceOnProductPurchased(string dataStr)
	{
		// Parsing and recording happen only when there is a subscriber; with none, the transaction
		// is neither stored nor saved.
		if( productPurchased != null )
		{
			Dictionary<string, object> dict = Json.Deserialize(dataStr) as Dictionary<string, object>;
			EMIAPTransaction t = TransactionFromSerializedDictionary(dict);

			// Stored and saved before the event fires, so a handler can call ValidatePurchase with
			// this id and find the receipt.
			EMIAPInterfaceAddInProgressTransaction( t );

			productPurchased(t);
		}
	}

	private void EMIAPInterfaceOnProductPurchaseFailed(string dataStr)
	{
		if( productPurchaseFailed != null )
		{
			// Failed transactions are parsed for the handler but never added to the in-progress
			// list.
			Dictionary<string, object> dict = Json.Deserialize(dataStr) as Dictionary<string, object>;
			EMIAPTransaction t = TransactionFromSerializedDictionary(dict);
			
			productPurchaseFailed(t);
		}
	}

	private void EMIAPInterfaceOnProductRestored(string dataStr)
	{
		Debug.Log("Attempting to restore product with data string: " + dataStr);

		if( productRestored != null )
		{
			Debug.Log("Restoring product");

			Dictionary<string, object> dict = Json.Deserialize(dataStr) as Dictionary<string, object>;
			EMIAPTransaction t = TransactionFromSerializedDictionary(dict);

			// Restored transactions join the same list as purchases and leave it the same way,
			// through ValidatePurchase.
			EMIAPInterfaceAddInProgressTransaction( t );

			productRestored(t);
		}
	}
}
