using UnityEngine;
using System;
using System.Collections.Generic;

using Facebook.MiniJSON;

/// <summary>
/// Coordinates the purchase flow: submit receipt, poll its status, deliver the product, then
/// finalize the receipt. Pending transactions survive restarts through Save/RestoreSchedulerData.
/// </summary>
public abstract class EMIAPScheduler : EMNetworkMessageScheduler
{
	/// <summary>
	/// At most one status request is in flight at a time; UpdateScheduling only sends when this
	/// list is empty.
	/// </summary>
	private List<EMGameServerRequest> mReceiptStatusRequests = new List<EMGameServerRequest>();
	private List<EMGameServerRequest> mFinalizeReceiptRequests = new List<EMGameServerRequest>();
	/// <summary>
	/// Non-null while a SubmitReceipt request is outstanding; it blocks new validations until a
	/// callback clears it.
	/// </summary>
	private EMGameServerRequest mValidatePurchaseRequest;
	private double mReceiptStatusTimer;
	private double mRetryAbandonedPurchaseTimer;
	private double mRetryReceiptFinalizationTimer;

	double mSecondsBetweenRetryAbandonedPurchase;
	double mSecondsBetweenRetryReceiptFinalization;
	double mSecondsBetweenReceiptStatus;

	public delegate void EMIAPSchedulerIAPDelivered(string productId);
	public event EMIAPSchedulerIAPDelivered iapDelivered;

	List<EMPendingTransaction> mPendingTransactions = new List<EMPendingTransaction>();
	string mFinalizingReceipt;

	public EMIAPScheduler() {
		mSecondsBetweenReceiptStatus = EMSettings.instance.FloatValue("seconds_between_receipt_status", 0f);
		mSecondsBetweenRetryAbandonedPurchase = EMSettings.instance.FloatValue("seconds_between_retry_abandoned_purchase", 0f);
		// Finalization retries share the receipt status interval, so both use one setting.
		mSecondsBetweenRetryReceiptFinalization = mSecondsBetweenReceiptStatus;
	}

	/// <summary>
	/// Only one finalize request is ever in flight. A second receipt arriving meanwhile is recorded
	/// here and is retried from mFinalizingReceipt by UpdateScheduling.
	/// </summary>
	private void SendFinalizeReceiptRequest(string receiptKey) {
		// Set before sending so validation stays blocked even if the request fails; a failure
		// leaves this set and the timer resends it.
		mFinalizingReceipt = receiptKey;

		// don't send multiple requests at once
		if (mFinalizeReceiptRequests.Count > 0) {
			return;
		}

		EMGame game = EMGame.mainGame;
		EMGameServerRequest request = new EMGameServerRequest(game.account.ephemeralName, game.account.durableName, "FinalizeReceipt", receiptKey);
		request.extraData = receiptKey;
		request.requestFinished += OnFinalizeReceiptRequestFinished;
		request.requestFailed += OnFinalizeReceiptRequestFailed;
		EMGameServerRequestQueue.mainQueue.SendRequest(request);
		mFinalizeReceiptRequests.Add(request);
	}

	private void OnFinalizeReceiptRequestFinished(EMGameServerRequest request, List<EMGameServerRequestEnvelope> envelopes) {
		// A mismatch means mFinalizingReceipt moved to another receipt while this one was in
		// flight, so the active receipt is left set.
		if (request.extraData.Equals(mFinalizingReceipt)) {
			mFinalizingReceipt = null;
		} else {
			EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("iap_finalized_inactive_receipt");
		}
		mFinalizeReceiptRequests.Remove(request);
	}

	private void OnFinalizeReceiptRequestFailed(EMGameServerRequest request, EMGameServerRequestError error) {
		mFinalizeReceiptRequests.Remove(request);
	}

	/// <summary>
	/// Reports the transaction as done to the store plugin so it stops being pending, then tells
	/// the player it failed.
	/// </summary>
	private void InvalidatePurchase(string transactionIdentifier) {
		EMIAPInterface.mainIAPInterface.ValidatePurchase(transactionIdentifier);
		EMGame.mainGame.ShowError("[PURCHASE_FAILED]");
	}

	/// <summary>
	/// The product is delivered before the store transaction is closed, so a crash in between
	/// leaves the transaction open rather than the purchase lost.
	/// </summary>
	private void ValidatePurchase(string transactionIdentifier) {
		EMIAPInterface iapInterface = EMIAPInterface.mainIAPInterface;
		EMIAPTransaction transaction = iapInterface.TransactionById(transactionIdentifier);
		if (transaction == null) {
			return;
		}

		string iapProduct = transaction.productIdentifier;
		DeliverIAPProduct(iapProduct, false);

		iapInterface.ValidatePurchase(transactionIdentifier);
		if (iapDelivered != null) {
			iapDelivered(iapProduct);
		}
	}

	// this method comes into play when a product is restored by the Amazon store, because we are given a transaction as opposed
	// to just a receipt - iOS and Google Play do not restore purchased products this way
	// as such, we need an entirely separate pathway to ensure that the product is delivered - this code is stolen from EMIAPInterface
	public void ProductRestored(EMIAPTransaction transaction) {
		Debug.Log("EMIAPScheduler is restoring purchase; delivering...");
		DeliverIAPProduct(transaction.productIdentifier, true);
		EMIAPInterface iapInterface = EMIAPInterface.mainIAPInterface;
		// simulate the normal validation process; there is no transaction/receipt pairing, so we're just going to report back
		// completion of the transaction; this just gets rid of the item from the pending transactions list
		iapInterface.ValidatePurchase(transaction.transactionIdentifier);
		// we don't need to do anything else; the validate purchase handling is what sends the "cash_purchase_finished" event
		// simulate an EMIAPScheduler IAP notification
		if (iapDelivered != null) {
			iapDelivered(transaction.productIdentifier);
		}
	}

	/// <summary>
	/// True once the server has accepted the receipt; such transactions are only polled, never
	/// resubmitted.
	/// </summary>
	private bool ProductPendingWithReceipt(EMIAPTransaction transaction) {
		foreach (EMPendingTransaction pendingTransaction in mPendingTransactions) {
			if (pendingTransaction.transactionId.Equals(transaction.transactionIdentifier) && pendingTransaction.receiptKey != null) {
				return true;
			}
		}
		return false;
	}

	private bool ProductPending(EMIAPTransaction transaction) {
		foreach (EMPendingTransaction pendingTransaction in mPendingTransactions) {
			if (pendingTransaction.transactionId.Equals(transaction.transactionIdentifier)) {
				return true;
			}
		}
		return false;
	}

	private void CreateValidatePurchaseRequestWithTransaction(EMIAPTransaction transaction) {
		// no concurrent product validation, and no validation while receipt finalization is in progress
		if (mValidatePurchaseRequest != null || mFinalizingReceipt != null) {
			return;
		}

		string iapProduct = transaction.productIdentifier;
		EMIAPServerProductInfo iapProductInfo = mNetworkService.IAPProductWithName(iapProduct);
		// With no server product info the receipt cannot carry a variant. The transaction stays
		// pending and is retried after hello.
		if (iapProductInfo == null && !BypassIAPProductSet(iapProduct)) {
			// we will always get called back when the hello request comes in and we can configure our products. however, if we've
			// actually gotten a hello back from the server, and we still can't configure the product, that's a problem.
			if (mNetworkService.helloReceived) {
				if (iapProduct != null) {
					EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("iap_product_no_longer_exists", "product_id", iapProduct);
				} else {
					EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("iap_product_no_longer_exists");
				}
			}
			return;
		}

		EMGame game = EMGame.mainGame;
		mValidatePurchaseRequest = new EMGameServerRequest(game.account.ephemeralName, game.account.durableName);
		mValidatePurchaseRequest.extraData = transaction.transactionIdentifier;
		mValidatePurchaseRequest.requestFailed += OnValidatePurchaseRequestFailed;
		mValidatePurchaseRequest.requestFinished += OnValidatePurchaseRequestFinished;
		// Envelope order is receipt payload, transaction id, then the optional product variant.
		List<object> envelopeData = SubmitReceiptPayloadForPlatform(transaction, iapProductInfo);
		mValidatePurchaseRequest.AddEnvelope("SubmitReceipt", envelopeData, 1);
		EMGameServerRequestQueue.mainQueue.SendRequest(mValidatePurchaseRequest);
	}

	private List<object> SubmitReceiptPayloadForPlatform(EMIAPTransaction transaction, EMIAPServerProductInfo iapProduct) {

		string payload = null;
		if (Application.platform == RuntimePlatform.Android) {
			Dictionary<string, object> androidPayload = new Dictionary<string, object>();
			androidPayload["productId"] = transaction.productIdentifier;
			androidPayload["token"] = transaction.transactionReceipt;
			// Amazon receipts also need the user id; the receipt goes in both token and receiptId.
			if (EMGenericPluginInterface.IsAmazonDevice() && transaction.userId != null) {
				androidPayload["userId"] = transaction.userId;
				androidPayload["receiptId"] = transaction.transactionReceipt;
			}
			payload = Json.Serialize(androidPayload);
		} else {
			payload = transaction.transactionReceipt;
		}
		List<object> envelopeData = new List<object>();
		envelopeData.Add(payload);
		envelopeData.Add(transaction.transactionIdentifier);
		if (iapProduct != null) {
			envelopeData.Add(iapProduct.variant.ToString());
		}
		return envelopeData;
	}

	private void OnValidatePurchaseRequestFinished(EMGameServerRequest request, List<EMGameServerRequestEnvelope> envelopes) {
		// Read from the field rather than the request argument; both point to the same request
		// because only one validation is in flight.
		string transactionIdentifier = (string)mValidatePurchaseRequest.extraData;
		EMGameServerRequestEnvelope envelope = envelopes[0];
		// Status 0 and -3 both return a receipt key to poll.
		if (envelope.status == 0 || envelope.status == -3) {
			// receipt status is waiting
			string receiptKey = (string)envelope.payload[0];
			// payload is string 0 if no receipt key needs to be recorded, indicating that the server did not accept the receipt
			if (!receiptKey.Equals("0")) {
				ReceiptUploaded(receiptKey, transactionIdentifier);
			}
		} else if (envelope.status == -6) {
			// product mismatch between receipt and transaction
			InvalidatePurchase(transactionIdentifier);
			EMPendingTransaction pendingTransaction = PendingTransactionWithTransactionId(transactionIdentifier);
			if (pendingTransaction != null) {
				// Clears finalization only if it belonged to this rejected receipt, so other
				// receipts keep their block.
				if (mFinalizingReceipt != null && mFinalizingReceipt.Equals(pendingTransaction.receiptKey)) {
					mFinalizingReceipt = null;
				}
				mPendingTransactions.Remove(pendingTransaction);
			}
		} else if (envelope.status < 0) {
			// some other error - we'll retry
		}
		mValidatePurchaseRequest = null;
	}

	// retry on any form of error
	private void OnValidatePurchaseRequestFailed(EMGameServerRequest request, EMGameServerRequestError error) {
		mValidatePurchaseRequest = null;
	}

	// some of the plugin schedulers override this method
	public virtual bool BypassIAPProductSet(string productId) {
		return false;
	}

	private EMPendingTransaction PendingTransactionWithReceiptKey(string receiptKey) {
		foreach (EMPendingTransaction pendingTransaction in mPendingTransactions) {
			if (pendingTransaction.receiptKey != null && pendingTransaction.receiptKey.Equals(receiptKey)) {
				return pendingTransaction;
			}
		}
		return null;
	}

	private EMPendingTransaction PendingTransactionWithTransactionId(string transactionId) {
		foreach (EMPendingTransaction pendingTransaction in mPendingTransactions) {
			if (pendingTransaction.transactionId.Equals(transactionId)) {
				return pendingTransaction;
			}
		}
		return null;
	}

	/// <summary>
	/// Attaching the key moves the transaction from resubmission to status polling.
	/// </summary>
	private void ReceiptUploaded(string receiptKey, string transactionId) {
		foreach (EMPendingTransaction pendingTransaction in mPendingTransactions) {
			if (pendingTransaction.transactionId.Equals(transactionId)) {
				pendingTransaction.receiptKey = receiptKey;
			}
		}
	}

	/// <summary>
	/// Shows the processing alert and records the transaction even when a request is already in
	/// flight, so it is picked up later by the retry timer.
	/// </summary>
	public void ValidateTransaction(EMIAPTransaction transaction) {
		if (ProductPendingWithReceipt(transaction) == false) {
			if (mValidatePurchaseRequest == null && mFinalizingReceipt == null) {
				CreateValidatePurchaseRequestWithTransaction(transaction);
			}
			EMGame.mainGame.ShowAlert(Localization.Get("[PURCHASE_PROCESSING]"));
			if (ProductPending(transaction) == false) {
				EMPendingTransaction pendingTransaction = new EMPendingTransaction();
				pendingTransaction.transactionId = transaction.transactionIdentifier;
				mPendingTransactions.Add(pendingTransaction);
			}
		}
	}

	public override void SaveSchedulerData(Dictionary<string, object> schedulerData) {
		base.SaveSchedulerData(schedulerData);
		Dictionary<string, object> localData = new Dictionary<string, object>();
		// The list object itself is stored, so later changes to mPendingTransactions show up in
		// this dictionary until it is saved.
		localData["pendingTransactions"] = mPendingTransactions;
		if (mFinalizingReceipt != null) {
			localData["finalizingReceipt"] = mFinalizingReceipt;
		}
		schedulerData[this.GetType().FullName] = localData;
	}

	[Serializable]
	private class EMPendingTransaction
	{
		public string transactionId { get; set; }
		public string receiptKey { get; set; }
	}

	public override void RestoreSchedulerData(Dictionary<string, object> schedulerData) {
		base.RestoreSchedulerData(schedulerData);
		if (schedulerData.ContainsKey(this.GetType().FullName)) {
			Dictionary<string, object> localData = (Dictionary<string, object>)schedulerData[this.GetType().FullName];
			if (localData.ContainsKey("finalizingReceipt")) {
				// A restored receipt blocks validation until UpdateScheduling finalizes it.
				mFinalizingReceipt = (string)localData["finalizingReceipt"];
			}
			if (localData.ContainsKey("pendingTransactions")) {
				mPendingTransactions = (List<EMPendingTransaction>)localData["pendingTransactions"];
			}
		}
	}

	// used by debug menu
	public void ClearPendingTransactions() {
		mPendingTransactions.Clear();
		mFinalizingReceipt = null;
	}

	/// <summary>
	/// Called with silent true on restored purchases and false on normal purchase delivery.
	/// </summary>
	public virtual void DeliverIAPProduct(string productId, bool silent) {
		// subclasses override this method to provide the ability to grant IAP products (which would
		// normally implement granting of each product via some EMGame or EMGame.mainGame.account method
	}

	public override void UpdateScheduling()
	{
		// Nothing is sent before hello, because product info and backoff depend on it.
		if (mNetworkService.helloReceived == false) {
			return;
		}

		EMGame game = EMGame.mainGame;
		EMGameServerRequestQueue requestQueue = EMGameServerRequestQueue.mainQueue;

		// Timers use the untrusted wall clock, so a device clock change can make a poll fire early
		// or late. Example: an interval of 30 and a backoff of 10 means at least 40 seconds
		// between polls.
		if (EMClock.instance.UntrustedSecondsSince1970() - mReceiptStatusTimer >= mSecondsBetweenReceiptStatus + BackoffSeconds()) {
			mReceiptStatusTimer = EMClock.instance.UntrustedSecondsSince1970();
			foreach (EMPendingTransaction outstandingTransaction in mPendingTransactions) {
				// The count check means only the first transaction with a key is polled per tick.
				if (outstandingTransaction.receiptKey != null && mReceiptStatusRequests.Count == 0) {
					EMGameServerRequest request = new EMGameServerRequest(game.account.ephemeralName, game.account.durableName, "GetReceiptStatus", outstandingTransaction.receiptKey);
					request.extraData = outstandingTransaction.receiptKey;
					request.requestFinished += OnReceiptStatusRequestFinished;
					request.requestFailed += OnReceiptStatusRequestFailed;
					requestQueue.SendRequest(request);
					mReceiptStatusRequests.Add(request);
				}
			}
		}

		if (EMClock.instance.UntrustedSecondsSince1970() - mRetryAbandonedPurchaseTimer >= mSecondsBetweenRetryAbandonedPurchase + BackoffSeconds()) {
			mRetryAbandonedPurchaseTimer = EMClock.instance.UntrustedSecondsSince1970();
			List<EMPendingTransaction> invalidPendingTransactions = new List<EMPendingTransaction>();
			// This pass is skipped while a validation or finalization is active, so a transaction
			// is never submitted twice.
			if (mValidatePurchaseRequest == null && mFinalizingReceipt == null) {
				foreach (EMPendingTransaction pendingTransaction in mPendingTransactions) {
					if (pendingTransaction.transactionId != null && pendingTransaction.receiptKey == null) {
						EMIAPInterface iapInterface = EMIAPInterface.mainIAPInterface;
						EMIAPTransaction transaction = iapInterface.TransactionById(pendingTransaction.transactionId);
						// re-validate transactions that are in a pending state; we need to retain the objects in the plugin until
						// the server has received a receipt
						if (transaction != null && transaction.purchased == true) {
							CreateValidatePurchaseRequestWithTransaction(transaction);
							// Stops after one submission because only one validation may be in
							// flight.
							break;
						} else if (transaction == null) {
							// for some reason, we've lost our transaction; remove us from the array, or we'll be stuck forever
							// log an event about this
							Dictionary<string, string> eventParameters = new Dictionary<string, string>();
							if (pendingTransaction.transactionId != null) {
								eventParameters["transaction_id"] = pendingTransaction.transactionId;
							}
							if (pendingTransaction.receiptKey != null) {
								eventParameters["receipt_key"] = pendingTransaction.receiptKey;
							}
							EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("iap_transaction_vanished", eventParameters);
							// queue for deletion
							invalidPendingTransactions.Add(pendingTransaction);
						}
					}
				}
			}

			// delete invalid pending transactions (do this afterwards to avoid invalidating the enumerator)
			foreach (EMPendingTransaction invalidPendingTransaction in invalidPendingTransactions) {
				mPendingTransactions.Remove(invalidPendingTransaction);
			}
		}

		// Resends the finalize request whenever a receipt is still waiting; a request already in
		// flight makes this a no-op.
		if (EMClock.instance.UntrustedSecondsSince1970() - mRetryReceiptFinalizationTimer >= mSecondsBetweenRetryReceiptFinalization + BackoffSeconds()) {
			mRetryReceiptFinalizationTimer = EMClock.instance.UntrustedSecondsSince1970();
			if (mFinalizingReceipt != null) {
				SendFinalizeReceiptRequest(mFinalizingReceipt);
			}
		}
	}

	private void OnReceiptStatusRequestFinished(EMGameServerRequest request, List<EMGameServerRequestEnvelope> envelopes) {
		string receiptKey = (string)request.extraData;
		// If the receipt key is no longer pending, pendingTransaction is null and the branches
		// below dereference it.
		EMPendingTransaction pendingTransaction = PendingTransactionWithReceiptKey(receiptKey);
		EMGameServerRequestEnvelope envelope = envelopes[0];
		if (envelope.status == 0) {
			string receiptStatus = (string)envelope.payload[0];
			// Throws on a payload that is not an integer, and the request stays in the list, which
			// blocks further polling.
			int receiptStatusValue = Int32.Parse(receiptStatus);
			// 3 indicates a purchased receipt status
			if (receiptStatusValue == EMSettings.instance.IntValue("receipt_final_state", 3) ||
					receiptStatusValue == -2) {
				ValidatePurchase(pendingTransaction.transactionId);
				mPendingTransactions.Remove(pendingTransaction);
				SendFinalizeReceiptRequest(receiptKey);
				EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("cash_purchase_finished");
			} else if (receiptStatusValue < 0) {
				InvalidatePurchase(pendingTransaction.transactionId);
				mPendingTransactions.Remove(pendingTransaction);
				SendFinalizeReceiptRequest(receiptKey);
				EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("cash_purchase_aborted");
			}
		} else if (envelope.status == -2) {
			InvalidatePurchase(pendingTransaction.transactionId);
			mPendingTransactions.Remove(pendingTransaction);
			if (receiptKey.Equals(mFinalizingReceipt)) {
				mFinalizingReceipt = null;
			}
		}
		mReceiptStatusRequests.Remove(request);
	}

	private void OnReceiptStatusRequestFailed(EMGameServerRequest request, EMGameServerRequestError error) {
		mReceiptStatusRequests.Remove(request);
	}

	/// <summary>
	/// The checks are ordered so the first reason found is the one logged.
	/// </summary>
	public bool IsIAPPurchaseInProgress() {
		EMStandardFlurryEventSender eventSender = EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>();
		// in flight status request
		if (mReceiptStatusRequests.Count > 0) {
			eventSender.LogStandardFlurryEvent("iap_purchase_in_progress", "reason", "Receipt status request pending");
			return true;
		}
		// in flight finalization request
		if (mFinalizeReceiptRequests.Count > 0) {
			eventSender.LogStandardFlurryEvent("iap_purchase_in_progress", "reason", "Finalizing receipt request pending");
			return true;
		}
		// transaction going to server (note - this can happen without an in-flight request, due to backoff requests)
		if (mValidatePurchaseRequest != null) {
			eventSender.LogStandardFlurryEvent("iap_purchase_in_progress", "reason", "Submit receipt request pending");
			return true;
		}
		// waiting to finalize a receipt
		if (mFinalizingReceipt != null) {
			eventSender.LogStandardFlurryEvent("iap_purchase_in_progress", "reason", "Waiting to finalize receipt");
			return true;
		}
		// check apple store state to see if transaction is in progress
		EMIAPInterface iapInterface = EMIAPInterface.mainIAPInterface;
		if (iapInterface.IsPurchaseInProgress()) {
			eventSender.LogStandardFlurryEvent("iap_purchase_in_progress", "reason", "iOS store");
			return true;
		}
		// if there are any pending transactions, log so we know we're in a state where a purchase is pending
		if (mPendingTransactions.Count > 0) {
			eventSender.LogStandardFlurryEvent("iap_purchase_in_progress", "reason", "Pending transactions in queue");
			return true;
		}
		return false;
	}

	/// <summary>
	/// Zeroing the timers makes every job due on the next UpdateScheduling.
	/// </summary>
	public void ApplicationDidBecomeActive() {
		mReceiptStatusTimer = 0;
		mRetryAbandonedPurchaseTimer = 0;
		mRetryReceiptFinalizationTimer = 0;
	}
}
