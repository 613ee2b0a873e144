/*
 * Applies an in-app purchase to the player's saved progression. It marks the player as a spender,
 * then grants hints or unlocks chapters depending on the product identifier. It then forces a
 * snapshot upload and a local save before handing off to the base scheduler. Non-silent deliveries
 * also show a completion alert and, when the account has no authenticator name, queue a dialog
 * asking for an email backup. BypassIAPProductSet returns false for every product.
 */
using UnityEngine;

public class IAPScheduler : EMIAPScheduler 
{
	public override void DeliverIAPProduct(string productId, bool silent)
	{
		Debug.Log("Delivering product " + productId);
		
		Debug.Log(" Retrieving player progression");
		PlayerProgression playerProgression = EMGame.mainGame.GetComponent<GameData>().playerProgression;
		// Set before the identifier is examined, so every delivered product flags the player as a
		// spender, including one that matches no branch below.
		playerProgression.hasSpentMoney = true;
		
		Debug.Log(" Evaluating product ID");
		// Any identifier containing ".hints." is treated as a hint pack, and the amount added is
		// the value the network service holds for that product name rather than a number fixed
		// here.
		if(productId.Contains(".hints.")) { 
			EMIAPServerProductInfo iapProduct = EMNetworkService.instance.IAPProductWithName(productId);
			playerProgression.hints += iapProduct.value;
		} else if(productId.Equals("com.melrarex.rnlt.persists.chap2")) {
			playerProgression.UnlockChapter(2);
			EMEventDispatcher.instance.FireEvent("CHAPTERS_UNLOCKED", null);
		} else if(productId.Equals("com.melrarex.rnlt.persists.chap3")) {
			playerProgression.UnlockChapter(3);
			EMEventDispatcher.instance.FireEvent("CHAPTERS_UNLOCKED", null);
		} else if(productId.Equals("com.melrarex.rnlt.persists.chap4")) {
			playerProgression.UnlockChapter(4);
			EMEventDispatcher.instance.FireEvent("CHAPTERS_UNLOCKED", null);
		} else if(productId.Equals("com.melrarex.rnlt.persists.chap234")) {
			playerProgression.UnlockChapter(2);
			playerProgression.UnlockChapter(3);
			playerProgression.UnlockChapter(4);
			EMEventDispatcher.instance.FireEvent("CHAPTERS_UNLOCKED", null);
		} else if(productId.Equals("com.melrarex.rnlt.persists.chap34")) {
			playerProgression.UnlockChapter(3);
			playerProgression.UnlockChapter(4);
			EMEventDispatcher.instance.FireEvent("CHAPTERS_UNLOCKED", null);
		} else if(productId.Equals("com.melrarex.rnlt.persists.chap234p")) {
			playerProgression.UnlockChapter(2);
			playerProgression.UnlockChapter(3);
			playerProgression.UnlockChapter(4);
			EMEventDispatcher.instance.FireEvent("CHAPTERS_UNLOCKED", null);
			
			// The extras bonus is guarded by extrasUnlocked, so the 15 hints are granted only once
			// across all the "p" bundles; for example, buying chap34p after chap4p re-unlocks
			// chapters 3 and 4 but adds no hints.
			if(!playerProgression.extrasUnlocked) {
				playerProgression.extrasUnlocked = true;
				playerProgression.hints += 15;
			}
		} else if(productId.Equals("com.melrarex.rnlt.persists.chap34p")) {
			playerProgression.UnlockChapter(3);
			playerProgression.UnlockChapter(4);
			if(!playerProgression.extrasUnlocked) {
				playerProgression.extrasUnlocked = true;
				playerProgression.hints += 15;
			}
			EMEventDispatcher.instance.FireEvent("CHAPTERS_UNLOCKED", null);
		} else if(productId.Equals("com.melrarex.rnlt.persists.chap4p")) {
			playerProgression.UnlockChapter(4);
			if(!playerProgression.extrasUnlocked) {
				playerProgression.extrasUnlocked = true;
				playerProgression.hints += 15;
			}
			EMEventDispatcher.instance.FireEvent("CHAPTERS_UNLOCKED", null);
		}
		
		Debug.Log ("Product delivered, forcing snapshot upload & saving");
		// Upload and save run after every branch and before base.DeliverIAPProduct, so the changed
		// progression is persisted even when silent is true.
		EMNetworkService.instance.ForceScheduling<EMSnapshotUploadScheduler>(null);
		EMGame.mainGame.GetComponent<SaveManager>().Save();
		if(!silent) {
			EMGame.mainGame.ShowAlert(Localization.Get("[PURCHASE_FINISHED]"));
			
			// A null or empty authenticator name both count as no backup email, which triggers the
			// backup request dialog.
			if(EMGame.mainGame.account.authenticatorName == null || EMGame.mainGame.account.authenticatorName.Length == 0) {
				EMDialogCreator dialogCreator2 = EMGame.mainGame.GetComponent<EMDialogCreator>();
				EMModalDialog dialog = dialogCreator2.CreateDialog("RequestEmailBackupDialog");
				EMDialogQueue.mainQueue.ShowDialog(dialog, 0);
			}
		}
		
		base.DeliverIAPProduct(productId, silent);
	}

	public override bool BypassIAPProductSet(string productId)
	{
		return false;
	}
}
