using UnityEngine;

public class EMTwitterInterface : MonoBehaviour
{
	public delegate void EMTwitterInterfaceTweetFailed();
	public delegate void EMTwitterInterfaceTweetSucceeded();
	public delegate void EMTwitterInterfaceFollowFailed();
	public delegate void EMTwitterInterfaceFollowSucceeded();
	
	public event EMTwitterInterfaceTweetFailed tweetFailed;
	public event EMTwitterInterfaceTweetSucceeded tweetSucceeded;
	public event EMTwitterInterfaceFollowFailed followFailed;
	public event EMTwitterInterfaceFollowSucceeded followSucceeded;
	
	private string mTweetText;
	private string mFollowTarget;
	private EMModalDialog mDialog;
	
	private bool mIsLoggingInForTweet;
	private bool mIsLoggingInForFollow;
	
#if UNITY_IPHONE
	[System.Runtime.InteropServices.DllImport ("__Internal")]
	private static extern int EMTwitterInterfaceShowTwitterDialog(string initialText, string listeningObject);
#elif UNITY_ANDROID && AMAZON
	private int EMTwitterInterfaceShowTwitterDialog(string initialText, string listeningObject)
	{
		AndroidJavaClass plugin = new AndroidJavaClass("com.melrarex.rnlt.amazonplugins.EMTwitterInterface");
		return plugin.CallStatic<int>("PostTweet", initialText);
    }

#elif UNITY_ANDROID
	private int EMTwitterInterfaceShowTwitterDialog(string initialText, string listeningObject)
	{
		using(AndroidJavaClass plugin = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMTwitterInterface"))
		{
			return plugin.CallStatic<int>("PostTweet", initialText);
		}
    }

#else
	private int EMTwitterInterfaceShowTwitterDialog(string initialText, string listeningObject)
	{
		Debug.LogWarning("EMTwitterInterfaceShowTwitterDialog not implemented");
		return 0;
	}
#endif
	
#if UNITY_IPHONE
	[System.Runtime.InteropServices.DllImport ("__Internal")]
	private static extern void EMTwitterInterfaceSetup(string consumerKey, string consumerSecret);
#elif UNITY_ANDROID && AMAZON
	private void EMTwitterInterfaceSetup(string consumerKey, string consumerSecret)
    {
    }
#elif UNITY_ANDROID
	private void EMTwitterInterfaceSetup(string consumerKey, string consumerSecret)
    {
    }
#else
	private void EMTwitterInterfaceSetup(string consumerKey, string consumerSecret)
	{
	}
#endif

	#if UNITY_IPHONE
	[System.Runtime.InteropServices.DllImport ("__Internal")]
	private static extern void EMTwitterInterfaceShutdown();
#elif UNITY_ANDROID
	private void EMTwitterInterfaceShutdown()
    {
    }
#else
	private void EMTwitterInterfaceShutdown()
	{
	}
#endif
	
#if UNITY_IPHONE
	[System.Runtime.InteropServices.DllImport ("__Internal")]
	private static extern void EMTwitterInterfacePostUpdate(string text);
#elif UNITY_ANDROID
	private static void EMTwitterInterfacePostUpdate(string text)
	{
		// Handled via callback, NOT directly.
	}
#else
	private void EMTwitterInterfacePostUpdate(string text)
	{
		Debug.LogWarning("EMTwitterInterfacePostUpdate not implemented");
	}
#endif
	
#if UNITY_IPHONE
	[System.Runtime.InteropServices.DllImport ("__Internal")]
	private static extern int EMTwitterInterfaceFollow(string target, string listeningObject);
#elif UNITY_ANDROID && AMAZON
	private int EMTwitterInterfaceFollow(string target, string listeningObject)
	{
		return 0;
    }

#elif UNITY_ANDROID
	private int EMTwitterInterfaceFollow(string target, string listeningObject)
	{
		return 0;
    }

#else
	private int EMTwitterInterfaceFollow(string target, string listeningObject)
	{
		Debug.LogWarning("EMTwitterInterfaceFollow not implemented");
		return 0;
	}
#endif

	public void Setup(string consumerKey, string consumerSecret)
	{
		EMTwitterInterfaceSetup(consumerKey, consumerSecret);
	}
	
	private void OnDestroy()
	{
		EMTwitterInterfaceShutdown();
	}
	
	public bool ShowTwitterDialog(string initialText)
	{
		mTweetText = initialText;
		int result = EMTwitterInterfaceShowTwitterDialog(initialText, gameObject.name);
		
		return result != 0;
	}
	
	// These functions are callbacks that are called from native
	// code when the plug-in calls UnitySendMessage.

	private void EMTwitterInterfaceOnTweetSent(string data)
	{
		if(tweetSucceeded != null)
		{
			tweetSucceeded();
		}
	}

	private void EMTwitterInterfaceOnFollowFailed(string data)
	{
		if(followFailed != null)
		{
			followFailed();
		}
	}
	
	private void EMTwitterInterfaceOnFollowSucceeded(string data)
	{
		if(followSucceeded != null)
		{
			followSucceeded();
		}
	}
	
	private void OnLoginFailedAndroid(string data)
	{
		if(mIsLoggingInForTweet)
		{
			mIsLoggingInForTweet = false;
			
			if(tweetFailed != null)
			{
				tweetFailed();
			}
		}
		else if(mIsLoggingInForFollow)
		{
			mIsLoggingInForFollow = false;
			
			if(followFailed != null)
			{
				followFailed();
			}
		}
		
		mTweetText = null;
		mFollowTarget = null;
	}
	
	private void OnLoginSucceededAndroid(string data)
	{
		if(mIsLoggingInForTweet)
		{
			mIsLoggingInForTweet = false;
			
			ShowTwitterDialogAndroid();
		}
		else if(mIsLoggingInForFollow)
		{
			mIsLoggingInForFollow = false;
			
			Follow(mFollowTarget);
		}
	}
	
	private void OnRequestSucceededAndroid(object data)
	{
		if(mTweetText != null)
		{
			if(tweetSucceeded != null)
			{
				tweetSucceeded();
			}

			mTweetText = null;
		}
		else if(mFollowTarget != null)
		{
			if(followSucceeded != null)
			{
				followSucceeded();
			}

			mFollowTarget = null;
		}
	}
	
	private void OnRequestFailedAndroid(string data)
	{
		if(mTweetText != null)
		{
			if(tweetFailed != null)
			{
				tweetFailed();
			}

			mTweetText = null;
		}
		else if(mFollowTarget != null)
		{
			if(followFailed != null)
			{
				followFailed();
			}

			mFollowTarget = null;
		}
	}
	
	private void OnTweetDialogClosed(EMModalDialog dialog)
	{
		mDialog = null;
	}
	
	private void OnTweetDialogForceClosed(EMModalDialog dialog)
	{
		mDialog = null;
		mTweetText = null;
	}
	
	private void OnTweetDialogButtonPressed(EMModalDialog dialog, string buttonName)
	{
		if(buttonName.Equals("button_ok"))
		{
			UILabel tweetLabel = dialog.transform.FindChild("Label1").GetComponent<UILabel>();
			
			string message = tweetLabel.text;
			
			if(message != null)
			{
				EMTwitterInterfacePostUpdate(message);
			}
		}
		else
		{
			mTweetText = null;
		}
		
		mDialog = null;
	}
	
	private void ShowTwitterDialogAndroid()
	{
		if(mDialog != null || mTweetText == null)
		{
			return;
		}
		
		mDialog = EMGame.mainGame.GetComponent<EMDialogCreator>().CreateDialog("TwitterDialog", mTweetText);
		
		EMDialogQueue.mainQueue.ShowDialog(mDialog, 0);
	
		mDialog.dialogClosed += OnTweetDialogClosed;
		mDialog.dialogForceClosed += OnTweetDialogForceClosed;
		mDialog.buttonPressed += OnTweetDialogButtonPressed;
	}
	
	public void Follow(string userName)
	{
		if(EMTwitterInterfaceFollow(userName, gameObject.name) == 0)
		{
			EMGame.mainGame.ShowError("[TWITTER_UNSUPPORTED]");
		}
	}
}
