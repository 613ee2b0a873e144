/*
 * Acts as the single shared hub that holds the registered network message schedulers and decides,
 * on each UpdateScheduling call, which of them may run, based on account setup, a pending snapshot
 * download and the loaded scene. A pending snapshot download blocks the other schedulers until it
 * is cleared. ParseHelloResponse takes the server's hello reply, stores account and clock values,
 * rebuilds the product table read by IAPProductWithName, then raises helloParsed. The service also
 * sends device token updates and chunked user feedback as one-off requests, tracking in-flight
 * requests in fields so duplicates are dropped.
 */
using System.Collections.Generic;

public class EMNetworkService
{

    //
    // MARK: - Ctor, Singleton, Delegates, and Properties
    //
    
    
    // DelegateClass: EMNetworkServiceHelloParsed
    public delegate void EMNetworkServiceHelloParsed( Dictionary<string, object> primaryResponse, Dictionary<string, object> clientProperties );
    
    
    // this delgate fires when the hello response has been parsed and the client is ready to send out requests
    public event EMNetworkServiceHelloParsed helloParsed;


    // private access modifier used to replicate lazy initialization of instance
    private static EMNetworkService mInstance = null;
    
    
    /// <summary>
    /// Non-null only while a token update is in flight; both completion callbacks reset it to null.
    /// </summary>
    EMGameServerRequest mUpdateDeviceTokenRequest;
    List<EMNetworkMessageScheduler> mNetworkMessageSchedulers = new List<EMNetworkMessageScheduler>();
    /// <summary>
    /// Filled only by ParseHelloResponse, keyed by ProductID; a later ID overwrites an earlier
    /// duplicate.
    /// </summary>
    Dictionary<string, EMIAPServerProductInfo> mProducts = new Dictionary<string, EMIAPServerProductInfo>();
    bool mNeedSnapshotDownload;
    public bool needSnapshotDownload
    {
        get { return mNeedSnapshotDownload; }
        // The snapshot scheduler's timer is reset only on a false-to-true change, so setting true
        // twice resets it once. RestoreSchedulerData goes through this setter, so a restored true
        // resets the timer only if that scheduler was already added.
        set 
        { 
            if( value )
            {
                UnityEngine.Debug.Log("!!! Need snapshot");
            }
            if( !mNeedSnapshotDownload && value )
            {
                EMSnapshotDownloadScheduler snapshotScheduler = Scheduler<EMSnapshotDownloadScheduler>();
                if( snapshotScheduler != null )
                {
                    snapshotScheduler.ResetTimer();
                }
            }
            mNeedSnapshotDownload = value; 
        }
    }
    
    public bool helloReceived { get; set; }
    
    /// <summary>
    /// Holds every feedback chunk request not yet finished or failed; SendUserFeedback refuses new
    /// text while any remain.
    /// </summary>
    List<EMGameServerRequest> mFeedbackRequests = new List<EMGameServerRequest>();
    
    EMNetworkService()
    {
        needSnapshotDownload = false;
    }
    
    /// <summary>
    /// Created on first access; there is no locking, so first use should stay on one thread.
    /// </summary>
    public static EMNetworkService instance
    {
        get 
        {
            if (mInstance == null) 
            {
                mInstance = new EMNetworkService();
            }
            return mInstance; 
        }
    }
	
	//
    // MARK: - Public Methods
    //
    public bool CanSendMessages()
    {
        try
        {
            return UnityEngine.Application.internetReachability != UnityEngine.NetworkReachability.NotReachable;
        }
        catch (System.Exception)
        {
            return false;
        }
    }
    
    public bool CanReachInternet()
    {
        try
        {
            return UnityEngine.Application.internetReachability != UnityEngine.NetworkReachability.NotReachable;
        }
        catch (System.Exception)
        {
            return false;
        }
    }
	
	/// <summary>
	/// Setup runs after the scheduler joins the list, so it already appears in Scheduler&lt;T&gt;()
	/// lookups while Setup runs.
	/// </summary>
	public void AddScheduler( EMNetworkMessageScheduler scheduler )
	{
	    mNetworkMessageSchedulers.Add( scheduler );
	    scheduler.Setup( this );
	}
	
	/// <summary>
	/// Without an ephemeral or durable name, it returns early unless a snapshot is pending and an
	/// authenticator name exists. While a snapshot is pending, only the snapshot scheduler is
	/// updated. Otherwise each enabled scheduler updates, if ShouldSendNetworkMessages allows it.
	/// </summary>
	public void UpdateScheduling()
	{
	    EMGame game = EMGame.mainGame;
	    if( game.account.ephemeralName == null && game.account.durableName == null ) // we are not set up
	    {
	        // a pending snapshot download may still go ahead once we are authenticated
	        if( !( needSnapshotDownload && game.account.authenticatorName != null ) )
	        {
	            return;
	        }
	    }
	    
        if (needSnapshotDownload)
        {
            EMSnapshotDownloadScheduler snapshotScheduler = Scheduler<EMSnapshotDownloadScheduler>();
            snapshotScheduler.UpdateScheduling();
        }
        else
        {
            foreach( EMNetworkMessageScheduler scheduler in mNetworkMessageSchedulers )
            {
                if( scheduler.isEnabled && ShouldSendNetworkMessages() )
                {
                    scheduler.UpdateScheduling();
                }
            }
        }
	}
	
//	 force a schedulers timer and discard the scheduled interval
    public void ForceScheduling<T>( System.Object data ) where T : EMNetworkMessageScheduler
    {
        EMGame game = EMGame.mainGame;
        if( game.account.ephemeralName == null && game.account.durableName == null ) // we are not set up
        {
            return;
        }
        
        // While a snapshot is pending, only EMSnapshotDownloadScheduler or a subclass may be
        // forced. For example, ApplicationDidBecomeActive's hello request is ignored then.
        if( needSnapshotDownload && !typeof(EMSnapshotDownloadScheduler).IsAssignableFrom(typeof(T)) )
        {
            return;
        }
        
        // Forces every registered scheduler of type T, not just the first one.
        foreach( EMNetworkMessageScheduler scheduler in mNetworkMessageSchedulers )
        {
            if( scheduler is T )
            {
                scheduler.ForceScheduling( data );
            }
        }
    }
	
	public void DisableScheduler<T>() where T : EMNetworkMessageScheduler
	{
	    foreach( EMNetworkMessageScheduler scheduler in mNetworkMessageSchedulers )
        {
            if( scheduler is T ) 
            {
                scheduler.isEnabled = false;
            }
        }
	}
	
	public void EnableScheduler<T>() where T : EMNetworkMessageScheduler
	{
	    foreach( EMNetworkMessageScheduler scheduler in mNetworkMessageSchedulers )
        {
            if( scheduler is T ) 
            {
                scheduler.isEnabled = true;
            }
        }
	}
	
	
	/// <summary>
	/// Returns the first match in registration order, or null when none of type T was added.
	/// </summary>
	public T Scheduler<T>() where T : EMNetworkMessageScheduler
	{
        foreach( EMNetworkMessageScheduler scheduler in mNetworkMessageSchedulers )
        {
            if( scheduler is T ) 
            {
                return (T)scheduler;
            }
        }
        return null;
	}

	/// <summary>
	/// False while a snapshot download is pending or the loaded scene is TransferMenu,
	/// ChallengeCodeMenu or FrontLoader.
	/// </summary>
	public bool ShouldSendNetworkMessages()
	{
	    string level = UnityEngine.Application.loadedLevelName;
	    bool isMessagingScene = !(level.Equals("TransferMenu") || level.Equals("ChallengeCodeMenu") || level.Equals("FrontLoader"));
	    
	    return !needSnapshotDownload && isMessagingScene;
	}
	
	/// <summary>
	/// Reachability chooses the message: when the device has internet, the fault is blamed on the
	/// server, otherwise on the general connection. Each branch also logs a matching analytics
	/// event.
	/// </summary>
	public void ShowSpecificConnectivityErrorMessage()
	{
	    if( CanReachInternet() )
	    {
	        EMGame.mainGame.ShowStartOfGameError( "[CONNECTION_ERROR_SERVER]" );
	        EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent( "server_error_shown" );
	    }
	    else
	    {
	        EMGame.mainGame.ShowStartOfGameError( "[CONNECTION_ERROR_GENERAL]" );
	        EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent( "general_error_shown" );
	    }
	}
	
	/// <summary>
	/// The payload is read by position: [0] is the client properties JSON and [1] is the primary
	/// response JSON. Any missing key or bad cast throws, is logged, and sets helloReceived false.
	/// Steps done before the throw, such as dataGroup or a partly refilled product table, are kept.
	/// helloReceived is never set true here.
	/// </summary>
	public void ParseHelloResponse( EMGameServerRequestEnvelope envelope )
	{
	    try
	    {
	        string encodedClientProperties = (string)envelope.payload[0];
            string encodedPrimaryResponse = (string)envelope.payload[1];
            
            Dictionary<string, object> clientProperties = (Dictionary<string, object>)Facebook.MiniJSON.Json.Deserialize( encodedClientProperties );
            Dictionary<string, object> primaryResponse = (Dictionary<string, object>)Facebook.MiniJSON.Json.Deserialize( encodedPrimaryResponse );
            
            // The outer object is replaced by its ClientProperties entry; helloParsed receives
            // this inner dictionary.
            clientProperties = (Dictionary<string, object>)clientProperties["ClientProperties"];
            string latestClientVersion = (string)clientProperties["latestClientVersion"];
            // Versions are compared ordinally as strings: "2.1" against app "2.0" gives a positive
            // result and shows the dialog. The appUpdateDialogShown flag limits it to one showing.
            if( string.CompareOrdinal( latestClientVersion, EMGenericPluginInterface.AppVersion() ) > 0 
                && !EMGame.mainGame.GetComponent<GameData>().playerProgression.appUpdateDialogShown )
            {
                UnityEngine.Debug.LogWarning( "App Update Available" );
                EMDialogCreator dialogCreator = EMGame.mainGame.GetComponent<EMDialogCreator>();
                EMModalDialog dialog = dialogCreator.CreateDialog( "AppUpdateDialog" );
                EMDialogQueue.mainQueue.ShowDialog(dialog);
                EMGame.mainGame.GetComponent<GameData>().playerProgression.appUpdateDialogShown = true;
            }
            
            Dictionary<string, object> productsInfo = (Dictionary<string, object>)primaryResponse["ProductsInfo"];
            string dataGroup = (string)primaryResponse["DataGroup"]; // tells the client if we are in an A/B test
            string profileKey = (string)primaryResponse["ProfileKey"];
            string serverTime = (string)primaryResponse["ServerTime"];

			EMGame.mainGame.account.dataGroup = dataGroup;
			EMGame.mainGame.account.profileKey = profileKey;

			// Clock sync up
			double serverSeconds = double.Parse(serverTime, System.Globalization.CultureInfo.InvariantCulture);
			EMClock.instance.SetServerTime(serverSeconds);
			
            List<object> encodedProducts = (List<object>)productsInfo["$Products"];
            // Cleared first, so products missing from this reply disappear from
            // IAPProductWithName.
            mProducts.Clear();
            foreach( object encodedProduct in encodedProducts )
            {
                Dictionary<string, object> encodedProdDict = (Dictionary<string, object>)encodedProduct;
                string prodID = (string)encodedProdDict["ProductID"];
                string variant = (string)encodedProdDict["Variant"];
                // MiniJSON yields whole numbers as long, so the casts go through long before
                // narrowing to int.
                long type = (long)encodedProdDict["Type"];
                long value = (long)encodedProdDict["Value"];
                
                // variant is the appID in our case
                EMIAPServerProductInfo product = new EMIAPServerProductInfo( prodID, (int)value, (int)type, int.Parse(variant));
                mProducts[prodID] = product;
            }
            
            // Raised only after every product parsed; a failure anywhere above skips it.
            if( helloParsed != null )
            {
                helloParsed( primaryResponse, clientProperties );
            }
	    }
	    catch( System.Exception e )
	    {
	        UnityEngine.Debug.LogException( e );
	        helloReceived = false;
	    }
	}
	
	public void ApplicationDidBecomeActive()
	{
	    ForceScheduling<EMHelloScheduler>(null);
	}

	/// <summary>
	/// The service's own flag is stored under its type's full name, and each scheduler then adds
	/// its own entries to the same dictionary.
	/// </summary>
	public Dictionary<string, object> SaveSchedulerData()
	{
	    Dictionary<string, object> data = new Dictionary<string, object>();
	    data[GetType().FullName] = needSnapshotDownload;
	    
	    foreach( EMNetworkMessageScheduler scheduler in mNetworkMessageSchedulers )
	    {
	        scheduler.SaveSchedulerData( data );
	    }
	    
	    return data;
	}
	
	/// <summary>
	/// The flag is restored only if present; otherwise the current value stays. Schedulers restore
	/// from the same dictionary in registration order.
	/// </summary>
	public void RestoreSchedulerData(Dictionary<string, object> data)
	{
	    if( data.ContainsKey( GetType().FullName ) )
	    {
	        needSnapshotDownload = (bool)data[ GetType().FullName ];
	    }
	    
	    foreach( EMNetworkMessageScheduler scheduler in mNetworkMessageSchedulers )
	    {
	        scheduler.RestoreSchedulerData( data );
	    }
	}
	
	public void ValidateTransaction( EMIAPTransaction transaction )
	{
	    EMIAPScheduler scheduler = Scheduler<EMIAPScheduler>();
	    if( scheduler != null )
	    {
	        scheduler.ValidateTransaction( transaction );
	    }
	}
	
	public bool IsIAPPurchaseInProgress()
	{
	    EMIAPScheduler scheduler = Scheduler<EMIAPScheduler>();
	    if( scheduler != null )
	    {
	        return scheduler.IsIAPPurchaseInProgress();
	    }
	    return false;
	}
	
	/// <summary>
	/// A call made while a request is in flight is dropped, not queued, even if its token differs.
	/// A token equal to the stored one is skipped too.
	/// </summary>
	public void UpdateDeviceToken( string token )
	{
        // an update request is already in progress
        if( mUpdateDeviceTokenRequest != null )
        {
            return;
        }

        // we have already set the token let it be.
        EMGame game = EMGame.mainGame;
        if( game.account.apnsToken != null && game.account.apnsToken.Equals( token ) )
        {
            return;
        }
        
        string gameRequest = "UpdateAPNSDeviceToken";
        // The request name depends on IsAmazonDevice: true picks UpdateADMRegistrationID, false
        // picks UpdateGCMRegistrationID.
        if( ! EMGenericPluginInterface.IsAmazonDevice() )
		{
			gameRequest = "UpdateGCMRegistrationID";
		}
		else
		{
			gameRequest = "UpdateADMRegistrationID";
		}
        
        // set up request
        mUpdateDeviceTokenRequest = new EMGameServerRequest( game.account.ephemeralName, game.account.durableName, 
                                                             gameRequest, token );
        // keep the token so it can be stored once the server confirms it
        mUpdateDeviceTokenRequest.extraData = token;
        mUpdateDeviceTokenRequest.requestFinished += OnUpdateAPNSRequestFinished;
        mUpdateDeviceTokenRequest.requestFailed += OnUpdateAPNSRequestFailed;
        
        // send it        
        EMGameServerRequestQueue.mainQueue.SendRequest( mUpdateDeviceTokenRequest );
	}
	
    /// <summary>
    /// Only the first envelope's status is read; zero or above counts as success and stores the
    /// token kept in extraData. On a negative status the stored token stays unchanged, so a later
    /// call with the same token will retry.
    /// </summary>
    void OnUpdateAPNSRequestFinished( EMGameServerRequest request, List<EMGameServerRequestEnvelope> envelopes )
    {
        // success
        EMGame game = EMGame.mainGame;
        EMGameServerRequestEnvelope envelope = envelopes[0];
        if( envelope.status >= 0 )
        {
            UnityEngine.Debug.Log("Device token updated successfully.");
            game.account.apnsToken = (string)request.extraData;
        }
        
        mUpdateDeviceTokenRequest = null;
    }
    
    void OnUpdateAPNSRequestFailed( EMGameServerRequest request, EMGameServerRequestError error )
    {
        // On failure the stored token is not changed, and the error goes to the out-of-date
        // handler.
        EMGame.mainGame.GetComponent<ClientOutOfDateErrorHandler>().HandleOutOfDateError(error);
        
        mUpdateDeviceTokenRequest = null;
    }
    
    /// <summary>
    /// Returns null for any name not in the last parsed hello reply, including before any hello was
    /// parsed.
    /// </summary>
    public EMIAPServerProductInfo IAPProductWithName( string name )
    {
        if( mProducts.ContainsKey( name ) )
        {
            return mProducts[name];
        }
        return null;
    }

    public void ProductRestored( EMIAPTransaction transaction )
    {
        UnityEngine.Debug.Log("EMNetworkService has received the product for restoration");
        EMIAPScheduler scheduler = Scheduler<EMIAPScheduler>();
        scheduler.ProductRestored( transaction );
    }

    /// <summary>
    /// Empty or null text is ignored. Text is sent as 250-character pieces, one request each. For
    /// example, 600 characters give pieces at 0, 250 and 500 with lengths 250, 250 and 100, so
    /// three requests are sent.
    /// </summary>
    public void SendUserFeedback( string text )
    {
        if( text == null || text.Length == 0 )
        {
            return;
        }
        
        if( mFeedbackRequests.Count > 0 )
        {
            // Can't send a feedback message while one is being transmitted.
            return;
        }
        
        // Split it into 250 length chunks, report back will show as separate messages
        for( int i = 0; i < text.Length; i += 250 )
        {
            int length = UnityEngine.Mathf.Min( 250, text.Length - i );
                
            string chunk = text.Substring( i, length );
            if( chunk.Length == 0 )
            {
                continue;
            }
            
            var feedback = new Dictionary<string,string>();
            feedback["category"] = "Feedback";
            // Each piece is percent-escaped before JSON serialization, so the server receives the
            // escaped form.
            feedback["feedback"] = System.Uri.EscapeDataString(chunk);
            string payload = Facebook.MiniJSON.Json.Serialize( feedback );
        
            EMGameServerRequest request = new EMGameServerRequest( EMGame.mainGame.account.ephemeralName, 
                EMGame.mainGame.account.durableName, "SendUserFeedback", payload );
            request.requestFinished += OnSendFeedbackRequestSucceeded;
            request.requestFailed += OnSendFeedbackRequestFailed;
            
            // Added before sending so the in-flight check sees it, even if the queue completes it
            // at once.
            mFeedbackRequests.Add( request );
            
            EMGameServerRequestQueue.mainQueue.SendRequest( request );
        }
    }
    
    /// <summary>
    /// Removing each request as it finishes or fails lets a new SendUserFeedback proceed once all
    /// chunks settle.
    /// </summary>
    void OnSendFeedbackRequestSucceeded( EMGameServerRequest request, List<EMGameServerRequestEnvelope> envelopes )
    {
        mFeedbackRequests.Remove( request );
    }

    void OnSendFeedbackRequestFailed( EMGameServerRequest request, EMGameServerRequestError error )
    {
        mFeedbackRequests.Remove( request );
    }
}
