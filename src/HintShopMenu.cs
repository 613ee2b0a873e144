/*
 * Runs a store menu that sells three hint packs. On Start it subscribes to the IAP interface's
 * product events and requests three product identifiers. When the reply holds exactly as many
 * products as were requested, it hides the downloading indicator, keeps each product that also has
 * server-side info, and fills in that item's amount and price labels. The three item buttons do
 * nothing until that list exists; after that, each one checks network access and whether a
 * purchase is already in progress, then buys by list position. Update refreshes the player's hint
 * label every frame, and OnDestroy removes the handlers that Start added.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class HintShopMenu : MonoBehaviour {
	private List<EMIAPProduct> mDownloadedProducts;
	/// <summary>
	/// Order matters: position i maps to the UI children named "Item{i+1}" and to the list index
	/// that the matching item button buys.
	/// </summary>
	private string[] mDesiredProducts = new string[]{ "com.melrarex.rnlt.hints.small", "com.melrarex.rnlt.hints.medium", "com.melrarex.rnlt.hints.large" };

	void Start(){
		EMIAPInterface.mainIAPInterface.productRequestFinished += OnProductRequestFinished;
		EMIAPInterface.mainIAPInterface.productRequestFailed += OnProductRequestFailed;

		// The reply arrives later, through OnProductRequestFinished or OnProductRequestFailed.
		EMIAPInterface.mainIAPInterface.RequestProducts( new List<string>( mDesiredProducts ) );

		// Only in the macOS editor, each Start adds 10 hints to the player's count.
		if( Application.platform == RuntimePlatform.OSXEditor ){
			EMGame.mainGame.GetComponent<GameData>().playerProgression.hints += 10;
		}
	}

	void OnDestroy(){
		EMIAPInterface.mainIAPInterface.productRequestFinished -= OnProductRequestFinished;	
		EMIAPInterface.mainIAPInterface.productRequestFailed -= OnProductRequestFailed;
	}
	
	public void OnItem1Pressed(){
		// This stays null until a full product reply has been processed, so presses before then do
		// nothing.
		if( mDownloadedProducts == null ){
			return;
		}

		if( !EMGame.mainGame.CheckCanAccessNetworkAndShowErrorIfNecessary() ){
			return;
		}

		if( EMNetworkService.instance.IsIAPPurchaseInProgress() ){
			EMGame.mainGame.ShowError( "[IAP_PURCHASE_IN_PROGRESS]" );
			return;
		}

		EMIAPInterface.mainIAPInterface.Purchase( mDownloadedProducts[ 0 ] );
	}
	
	public void OnItem2Pressed(){
		if( mDownloadedProducts == null ){
			return;
		}
		
		if( !EMGame.mainGame.CheckCanAccessNetworkAndShowErrorIfNecessary() ){
			return;
		}

		if( EMNetworkService.instance.IsIAPPurchaseInProgress() ){
			EMGame.mainGame.ShowError( "[IAP_PURCHASE_IN_PROGRESS]" );
			return;
		}
		
		EMIAPInterface.mainIAPInterface.Purchase( mDownloadedProducts[ 1 ] );
	}
	
	public void OnItem3Pressed(){
		if( mDownloadedProducts == null ){
			return;
		}
		
		if( !EMGame.mainGame.CheckCanAccessNetworkAndShowErrorIfNecessary() ){
			return;
		}

		if( EMNetworkService.instance.IsIAPPurchaseInProgress() ){
			EMGame.mainGame.ShowError( "[IAP_PURCHASE_IN_PROGRESS]" );
			return;
		}
		
		EMIAPInterface.mainIAPInterface.Purchase( mDownloadedProducts[ 2 ] );
	}

	private void OnBackPressed(){
		EMGame.mainGame.GetComponent<EMMenuStack>().GoBack();
	}
	
	private void OnClosePressed(){
		EMGame.mainGame.GetComponent<EMMenuStack>().CloseAllMenus();
	}

	private void OnProductRequestFinished( List<EMIAPProduct> products ){
		// A reply with any other count is ignored, which leaves the buttons inert and the
		// downloading indicator visible.
		if( products.Count == mDesiredProducts.Length ){
			ModifyUIForDownloadedProducts( products );
		}
	}

	private void ModifyUIForDownloadedProducts( List<EMIAPProduct> products ){
		Transform downloadingIndicator = transform.FindChild( "Downloading" );
		if( downloadingIndicator != null ){
			downloadingIndicator.gameObject.SetActive( false );
		}

		mDownloadedProducts = new List<EMIAPProduct>();

		for( int i=0; i<mDesiredProducts.Length; i++ ){
			// Copies i so that the anonymous delegate captures this iteration's value.
			int j = i;
			EMIAPProduct item = products.Find( delegate( EMIAPProduct obj ){
				return obj.productIdentifier.Equals( mDesiredProducts[ j ] );
			}) as EMIAPProduct;

			if( item == null ){
				continue;
			}

			// A product the store returned is still skipped if the network service has no matching
			// info, because that info supplies the hint amount shown.
			EMIAPServerProductInfo serverInfo = EMNetworkService.instance.IAPProductWithName( item.productIdentifier );

			if( serverInfo == null ){
				continue;
			}

			mDownloadedProducts.Add( item );
			
			// For i = 0 this looks up Item1, then its child LabelAmount1.
			UILabel amount = transform.FindChild( "Item" + (i+1) ).FindChild( "LabelAmount" + (i+1) ).GetComponent< UILabel >();
			UILabel cost = transform.FindChild( "Item" + (i+1) ).FindChild( "LabelCost" + (i+1) ).GetComponent< UILabel >();

			amount.text = serverInfo.value.ToString();
			cost.text = item.localizedPrice;

			Debug.Log( "Setting up UI for: " + item.productIdentifier );
		}
	}

	private void OnProductRequestFailed(){
		EMGame.mainGame.ShowError( "[STORE_CONNECTION_FAILED]" );
	}
	
	private void Update(){
		// Reads the hint count every frame, so changes from purchases or the editor bonus show up
		// without any extra wiring.
		transform.FindChild( "LabelPlayerAmount" ).GetComponent< UILabel >().text = EMGame.mainGame.GetComponent< GameData >().playerProgression.hints.ToString();
	}
}
