/*
 * A Unity component whose lifecycle methods are empty. It holds one method that schedules a local
 * notification and a set of handlers that log the outcome of IAP events, achievement reporting,
 * Facebook posts and other callbacks.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook;

public class EMTestbed : MonoBehaviour {

	void Awake () {
	}

	void Start () {
	}

	private void ShowTestNotification()
	{
		// Enables OS notifications for this event type first, then schedules the notification,
		// then calls PushNotificationsForward.
		EMLocalNotificationService.instance.EnableOSNotificationsOfType( eLocalNotificationEventType.TRAINING_SUCCESSFUL );

		EMLocalNotificationService.instance.ScheduleBasicNotification( "Hello!",10, eLocalNotificationEventType.TRAINING_SUCCESSFUL );

		EMLocalNotificationService.instance.PushNotificationsForward( 5 );
	}

	private void OnProductRequestFinished(List<EMIAPProduct> products)
	{
		foreach( EMIAPProduct p in products )
		{
			// The last field is true when EMNetworkService has a product entry under the store
			// identifier.
			Debug.Log( p.localizedTitle + ", " + p.localizedDescription + ", " + p.productIdentifier + ", " + p.localizedPrice + ", " + (EMNetworkService.instance.IAPProductWithName( p.productIdentifier ) != null) );
		}

		Debug.Log("Product Request Finished:" + products.Count  );
	}

	private void OnProductRequestFailed()
	{
		Debug.Log("Product Request Failed");
	}

	private void OnProductPurchased(EMIAPTransaction transaction)
	{
		Debug.Log("Product purchase success!");
		Debug.Log(transaction.productIdentifier);
		Debug.Log(transaction.transactionReceipt);
		Debug.Log(transaction.transactionIdentifier);
	}

	private void OnProductPurchaseFailed(EMIAPTransaction transaction)
	{
		// Calls ValidatePurchase with the failed transaction's id, which removes any in-progress
		// entry with that id and saves; this throws if no EMIAPInterface has run Awake.
		EMIAPInterface.mainIAPInterface.ValidatePurchase(transaction.transactionIdentifier);
		Debug.Log("Product purchase failure");
	}

	private void OnTapjoyConnectionSucceeded()
	{
		Debug.Log("Tapjoy connected!");
	}

	private void OnFacebookLoginSucceeded()
	{
		Debug.Log("Facebook logged in!");		
	}

	private void OnFacebookLoginFailed()
	{
		Debug.Log("Facebook login failed");
	}

	private void OnPostComplete(FBResult result)
	{
		// A null Error is treated as success.
		if( result.Error == null )
		{
			Debug.Log("Post complete!");
		}
		else
		{
			Debug.Log("Post failed!");
		}
	}

	private void OnAuthenticationFinished(bool success)
	{
		// Logs and continues whether or not success is true.
		Debug.Log("Authenticated!");

		Social.LoadAchievements(OnAchievementsLoaded);

		// Picks the achievement id by platform; the non-Android id is passed exactly as written.
		if( Application.platform == RuntimePlatform.Android )
		{
			Social.ReportProgress("rnlt.achievement.test1", 100.0d, OnAchievementProgressReported);
		}
		else
		{
			Social.ReportProgress("CgkIssequcIYEAIQAA", 100.0d, OnAchievementProgressReported);
		}
	}

	private void OnAchievementsLoaded(UnityEngine.SocialPlatforms.IAchievement[] achievements)
	{

	}

	private void OnAchievementProgressReported(bool success)
	{
		Debug.Log("Reported!");
	}
	
	private void OnTweetSent(string extraData)
	{
		Debug.Log("Tweet sent!");
	}

	void Update () {
	}

	private void TestRequestFinished()
	{

	}
}
