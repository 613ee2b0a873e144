using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Sends the server requests one at a time, in the order given, each as a coroutine on the main
/// game object. A request that has just been given names is sent again before the others; when the
/// server invalidates all requests, the waiting ones are dropped.
/// </summary>
public class EMGameServerRequestQueue
{
	private List<EMGameServerRequest> mRequests = new List<EMGameServerRequest>();
	private bool mSending;

	public void ClearQueueExceptCurrent()
	{
		mRequests.Clear();
	}

	private static EMGameServerRequestQueue mInstance;
	public static EMGameServerRequestQueue mainQueue
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = new EMGameServerRequestQueue();
			}
			return mInstance;
		}
	}

	public void SendRequest(EMGameServerRequest request)
	{
		request.resendRequired += OnResendRequired;
		request.allRequestsInvalidated += ClearQueueExceptCurrent;
		mRequests.Add(request);
		if (!mSending)
		{
			EMGame.mainGame.StartCoroutine(SendRequests());
		}
	}

	private void OnResendRequired(EMGameServerRequest request)
	{
		mRequests.Insert(0, request);
	}

	private IEnumerator SendRequests()
	{
		mSending = true;
		while (mRequests.Count > 0)
		{
			EMGameServerRequest request = mRequests[0];
			mRequests.RemoveAt(0);
			yield return request.Send();
		}
		mSending = false;
	}

}
