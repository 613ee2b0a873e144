/*
 * Main game component: Awake publishes it as the static mainGame and sets the frame rate, Start
 * opens an analytics session on iPhone or Android and activates either the GameCircle or the
 * Google Play Games social platform, and Update ticks EMGameCenterService every frame. The dialog
 * helpers build dialogs with the EMDialogCreator on the same GameObject and queue them on
 * EMDialogQueue.mainQueue, differing only in which display flags they set. Pausing the app logs a
 * leave event, and resuming forces a hello to the server.
 */
using UnityEngine;

public class EMGame : MonoBehaviour
{
	private double mFPSTimer = 0;
	private int mFPS = 0;
	
    private EMAccount mAccount = new EMAccount();

    private static EMGame mMainGame = null;

    public EMAccount account { get { return mAccount; } set { mAccount = value; } }

    public static EMGame mainGame { get { return mMainGame; } }

    private void Awake()
    {
        Application.targetFrameRate = 60;
        // Set in Awake so that other components' Start methods can reach mainGame; if several
        // instances wake, the last one wins.
        mMainGame = this;
    }

    private void Start()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            string key = (Application.platform == RuntimePlatform.IPhonePlayer) ? "YOUR_FLURRY_API_KEY_IPHONE" : "YOUR_FLURRY_API_KEY_ANDROID";
            EMFlurryInterface.StartSession(key);
        }
		
		// Amazon devices get GameCircle as Social.Active, and every other device gets Google Play
		// Games.
		if (EMGenericPluginInterface.IsAmazonDevice())
		{
			Social.Active = GameCircleSocial.Instance;
		}
		else
		{
			GooglePlayGames.PlayGamesPlatform.Activate();
		}
    }

    public void RegisterForRemoteNotifications()
    {
        // registration will trigger the callback and send the device token
        Debug.Log ("Registering for remote notifications from Unity side");
        using (AndroidJavaClass cls = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMRemoteNotificationInterface")) 
        {
            cls.CallStatic("RegisterForRemoteNotifications", "YOUR_GCM_SENDER_ID");
        }
    }
    
    private void EMRemoteNotificationInterfaceRegistrationSucceeded (string dataStr) 
    {
        // process the device token here
        Debug.Log ("Updating device token: " + dataStr);
        EMNetworkService.instance.UpdateDeviceToken(dataStr);
    }

    private void Update()
    {
        EMGameCenterService.instance.Update();
    }

    public void ShowError(string error)
    {
        var creator = this.GetComponent<EMDialogCreator>();
        var dialog = creator.CreateDialog("ErrorDialog", error);
        dialog.canShowDuringCinematic = true;
        EMDialogQueue.mainQueue.ShowDialog(dialog, 0);
    }

    public void ShowStartOfGameError(string error)
    {
        var creator = this.GetComponent<EMDialogCreator>();
        var dialog = creator.CreateDialog("ErrorDialog", error);
        // Unlike ShowError, this dialog may also show before the game has started, which is why
        // start-up and network failures use it.
        dialog.canShowBeforeGameStarts = true;
        dialog.canShowDuringCinematic = true;
        EMDialogQueue.mainQueue.ShowDialog(dialog, 0);
    }
    
    public void ShowNetworkError(string msg, EMGameServerRequestError actualError)
    {
        
        // A null error carries no server code, so msg is shown as it is. Code -1001 is routed to
        // ClientOutOfDateErrorHandler, and -10 or -11 replace msg with the maintenance text key.
        if (actualError == null)
        {
            mainGame.ShowStartOfGameError(msg);
        }
        else if (actualError.code == -1001)
        {
            mainGame.GetComponent<ClientOutOfDateErrorHandler>().HandleOutOfDateError(actualError);
        }
        else if (actualError.code == -10 || actualError.code == -11)
        {
            mainGame.ShowStartOfGameError("[ACCOUNT_UNDER_MAINTENANCE]");
        }
        else
        {
            mainGame.ShowStartOfGameError(msg);
        }
    }

    public EMModalDialog ShowAlert(string alert)
    {
        var creator = this.GetComponent<EMDialogCreator>();
        var dialog = creator.CreateDialog("AlertDialog", alert);
        dialog.canShowDuringCinematic = true;
        EMDialogQueue.mainQueue.ShowDialog(dialog, 0);
		// Returned so the caller can keep a handle on the queued dialog.
		return dialog;
    }
	
	private void UpdateFPSCounter()
	{
		mFPS++;
		if (Time.realtimeSinceStartup - mFPSTimer >= 1.0)
		{
			var fpsLabel = GameObject.Find("FPS");
			if (fpsLabel != null)
			{
				fpsLabel.GetComponent<UILabel>().text = mFPS.ToString();
			}
			mFPSTimer = Time.realtimeSinceStartup;
			mFPS = 0;
		}
	}
	
	public bool CheckCanAccessNetworkAndShowErrorIfNecessary()
	{
		// Reachability is checked first, so a device with no connection gets the general message
		// rather than the server one.
		if (!EMNetworkService.instance.CanReachInternet())
		{
    		ShowError( "[CONNECTION_ERROR_GENERAL]" );
			return false;
		}
		else if (!EMNetworkService.instance.helloReceived || !EMNetworkService.instance.ShouldSendNetworkMessages())
		{
			ShowError( "[CONNECTION_ERROR_SERVER]" );
			return false;
		}
		
		return true;
	}
	
	private void OnApplicationPause(bool pause)
	{
        if (!pause) 
        {
            // On resume a hello is forced through EMHelloScheduler; on pause a ui_left_app event
            // is logged instead.
            EMNetworkService.instance.ForceScheduling<EMHelloScheduler>(null);
        } 
		else 
		{
			EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("ui_left_app");
		}
	}
}
