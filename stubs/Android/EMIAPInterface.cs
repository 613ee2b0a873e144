// Stand-in for the Java plug-in com.melrarex.rnlt.androidplugins.EMIAPInterface (Google Play
// billing). A plain stand-in: it knows the game's products from its own small table, and billing
// answers unpaid, so every purchase fails. Only a test's own call (MakeNextPurchaseSucceed,
// AddRestorable) makes it answer a purchase as made; no setting, file or variable turns that on.
// Answers go back as the Java side sends them, with UnitySendMessage to the object named in Setup:
//   EMIAPInterfaceOnProductRequestFinished  [{"productIdentifier","localizedTitle","localizedDescription","localizedPrice"}, ...]
//   EMIAPInterfaceOnProductRequestFailed    a plain message
//   EMIAPInterfaceOnProductPurchaseFailed   {"productIdentifier","purchased":"no"}
//   EMIAPInterfaceOnProductPurchased        {"transactionIdentifier","productIdentifier","transactionReceipt","purchased":"yes"}
//   EMIAPInterfaceOnProductRestored         the same as EMIAPInterfaceOnProductPurchased
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace com.melrarex.rnlt.androidplugins
{
	public static class EMIAPInterface
	{
		private class Product
		{
			public string identifier;
			public string title;
			public string description;
			public string price;

			public Product(string identifier, string title, string description, string price)
			{
				this.identifier = identifier;
				this.title = title;
				this.description = description;
				this.price = price;
			}
		}

		// The products the game names: the hint packs of HintShopMenu and the chapter products
		// that IAPScheduler delivers.
		private static readonly Product[] sProducts = new Product[]
		{
			new Product("com.melrarex.rnlt.hints.small", "Small Hint Pack", "A small pack of hints.", "$0.99"),
			new Product("com.melrarex.rnlt.hints.medium", "Medium Hint Pack", "A medium pack of hints.", "$1.99"),
			new Product("com.melrarex.rnlt.hints.large", "Large Hint Pack", "A large pack of hints.", "$4.99"),
			new Product("com.melrarex.rnlt.persists.chap2", "Chapter 2", "Unlocks chapter 2.", "$1.99"),
			new Product("com.melrarex.rnlt.persists.chap3", "Chapter 3", "Unlocks chapter 3.", "$1.99"),
			new Product("com.melrarex.rnlt.persists.chap4", "Chapter 4", "Unlocks chapter 4.", "$1.99"),
			new Product("com.melrarex.rnlt.persists.chap34", "Chapters 3 and 4", "Unlocks chapters 3 and 4.", "$2.99"),
			new Product("com.melrarex.rnlt.persists.chap234", "Chapters 2 to 4", "Unlocks chapters 2, 3 and 4.", "$3.99"),
			new Product("com.melrarex.rnlt.persists.chap4p", "Chapter 4 and Extras", "Unlocks chapter 4 and the extras.", "$2.99"),
			new Product("com.melrarex.rnlt.persists.chap34p", "Chapters 3 and 4 and Extras", "Unlocks chapters 3 and 4 and the extras.", "$3.99"),
			new Product("com.melrarex.rnlt.persists.chap234p", "Chapters 2 to 4 and Extras", "Unlocks chapters 2, 3 and 4 and the extras.", "$4.99"),
		};

		private static readonly object sLock = new object();
		private static string sListeningObjectName;
		private static bool sNextPurchaseSucceeds;
		private static readonly List<string> sRestorable = new List<string>();
		// Receipts (purchase tokens) of purchases made and not yet closed by ValidateTransaction.
		private static readonly HashSet<string> sOpenReceipts = new HashSet<string>();

		/// <summary>
		/// Keeps the name of the object that gets the EMIAPInterfaceOn... answers.
		/// </summary>
		public static void Setup(string gameObjectName)
		{
			lock (sLock)
			{
				sListeningObjectName = gameObjectName;
			}
		}

		public static bool CanMakePayments()
		{
			return true;
		}

		/// <summary>
		/// Purchases are answered at once, so none is ever waiting.
		/// </summary>
		public static bool IsPurchaseInProgress()
		{
			return false;
		}

		/// <summary>
		/// productIds are separated by spaces. Answers the products it knows, in the order asked,
		/// or that the request failed when it knows none.
		/// </summary>
		public static void RequestProducts(string productIds)
		{
			List<Dictionary<string, string>> found = new List<Dictionary<string, string>>();
			foreach (string id in (productIds ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
			{
				Product product = FindProduct(id);
				if (product == null) continue;
				Dictionary<string, string> entry = new Dictionary<string, string>();
				entry["productIdentifier"] = product.identifier;
				entry["localizedTitle"] = product.title;
				entry["localizedDescription"] = product.description;
				entry["localizedPrice"] = product.price;
				found.Add(entry);
			}
			if (found.Count == 0)
			{
				UnityEngine.Debug.Log("Store: no products found for " + productIds);
				Send("EMIAPInterfaceOnProductRequestFailed", "No products found");
				return;
			}
			Send("EMIAPInterfaceOnProductRequestFinished", JsonSerializer.Serialize(found));
		}

		/// <summary>
		/// Billing answers unpaid: the purchase fails, unless a test armed MakeNextPurchaseSucceed.
		/// </summary>
		public static void Purchase(string productId)
		{
			bool succeed;
			lock (sLock)
			{
				succeed = sNextPurchaseSucceeds;
				sNextPurchaseSucceeds = false;
			}
			if (!succeed || FindProduct(productId) == null)
			{
				UnityEngine.Debug.Log("Store: the purchase of " + productId + " failed: payment declined");
				Dictionary<string, string> failed = new Dictionary<string, string>();
				failed["productIdentifier"] = productId;
				failed["purchased"] = "no";
				Send("EMIAPInterfaceOnProductPurchaseFailed", JsonSerializer.Serialize(failed));
				return;
			}
			UnityEngine.Debug.Log("Store: purchased " + productId);
			Send("EMIAPInterfaceOnProductPurchased", MadeTransaction(productId));
		}

		/// <summary>
		/// Closes (consumes) the store purchase with this receipt. Nothing is sent back.
		/// </summary>
		public static void ValidateTransaction(string receipt)
		{
			bool closed;
			lock (sLock)
			{
				closed = receipt != null && sOpenReceipts.Remove(receipt);
			}
			UnityEngine.Debug.Log(closed ? "Store: purchase closed" : "Store: no open purchase with this receipt");
		}

		/// <summary>
		/// Restores what the account owns: nothing, unless a test added restorable products. The
		/// game has no handler for the end of a restore, so nothing else is sent.
		/// </summary>
		public static void RestorePurchases()
		{
			List<string> restorable;
			lock (sLock)
			{
				restorable = new List<string>(sRestorable);
			}
			UnityEngine.Debug.Log("Store: " + restorable.Count + " purchases to restore");
			foreach (string productId in restorable)
			{
				Send("EMIAPInterfaceOnProductRestored", MadeTransaction(productId));
			}
		}

		// ---- for tests only: nothing but a test's own call changes these ----

		/// <summary>
		/// For tests: when true, the next Purchase of a known product succeeds (once).
		/// </summary>
		public static void MakeNextPurchaseSucceed(bool succeed)
		{
			lock (sLock)
			{
				sNextPurchaseSucceeds = succeed;
			}
		}

		/// <summary>
		/// For tests: RestorePurchases answers this product as restored.
		/// </summary>
		public static void AddRestorable(string productId)
		{
			lock (sLock)
			{
				sRestorable.Add(productId);
			}
		}

		/// <summary>
		/// For tests: whether a purchase with this receipt is made and not yet closed.
		/// </summary>
		public static bool IsReceiptOpen(string receipt)
		{
			lock (sLock)
			{
				return receipt != null && sOpenReceipts.Contains(receipt);
			}
		}

		/// <summary>
		/// For tests: back to the plain store (unpaid, nothing restorable, nothing open).
		/// </summary>
		public static void Reset()
		{
			lock (sLock)
			{
				sNextPurchaseSucceeds = false;
				sRestorable.Clear();
				sOpenReceipts.Clear();
			}
		}

		// ---- helpers ----

		private static Product FindProduct(string productId)
		{
			foreach (Product product in sProducts)
			{
				if (product.identifier == productId) return product;
			}
			return null;
		}

		/// <summary>
		/// A made-up Google Play order: an order id (GPA.xxxx-xxxx-xxxx-xxxxx) and a purchase token
		/// as the receipt, which the game sends on as {"productId", "token"}.
		/// </summary>
		private static string MadeTransaction(string productId)
		{
			Random random = Random.Shared;
			string orderId = string.Format("GPA.{0:D4}-{1:D4}-{2:D4}-{3:D5}",
				random.Next(10000), random.Next(10000), random.Next(10000), random.Next(100000));
			string token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
			lock (sLock)
			{
				sOpenReceipts.Add(token);
			}
			Dictionary<string, string> transaction = new Dictionary<string, string>();
			transaction["transactionIdentifier"] = orderId;
			transaction["productIdentifier"] = productId;
			transaction["transactionReceipt"] = token;
			transaction["purchased"] = "yes";
			return JsonSerializer.Serialize(transaction);
		}

		private static void Send(string method, string data)
		{
			string objectName;
			lock (sLock)
			{
				objectName = sListeningObjectName;
			}
			if (objectName == null)
			{
				UnityEngine.Debug.Log("Store: no listener set up for " + method);
				return;
			}
			com.unity3d.player.UnityPlayer.UnitySendMessage(objectName, method, data);
		}
	}
}
