/*
 * Connects the main in-app purchase interface's events to the network service. Completed purchases
 * go for validation, restored ones are forwarded, and failures show a localized error.
 */
using UnityEngine;

public class StoreListener : MonoBehaviour {
    void Awake() {
        EMIAPInterface.mainIAPInterface.productPurchased += OnProductPurchased;
        EMIAPInterface.mainIAPInterface.productRestored += OnProductRestored;
        EMIAPInterface.mainIAPInterface.productPurchaseFailed += OnProductPurchaseFailed;
    }

   void OnProductPurchased(EMIAPTransaction transaction) {
        EMNetworkService.instance.ValidateTransaction(transaction);
    }

    void OnProductRestored(EMIAPTransaction transaction) {
        Debug.Log("StoreListener retrieved transaction for restoration: " + transaction.productIdentifier);
        EMNetworkService.instance.ProductRestored(transaction);
    }

    /// <summary>
    /// The failed transaction is not inspected; every failure shows the same message.
    /// </summary>
    void OnProductPurchaseFailed(EMIAPTransaction transaction) {
        EMGame.mainGame.ShowError(Localization.Get("[PURCHASE_FAILED_ITUNES]"));
    }
}
