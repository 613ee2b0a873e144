using System.Collections.Generic;

/// <summary>
/// Says Hello to the server on a timer (seconds_between_hello plus the backoff), or at once when
/// forced. A successful answer marks the Hello received and is parsed by the network service; a
/// failed one marks it not received.
/// Accelerated scheduling sends the next Hello without waiting for the interval.
/// </summary>
public class EMHelloScheduler : EMNetworkMessageScheduler
{
	private EMGameServerRequest mHelloRequest;
	private double mHelloTimer;
	private double mSecondsBetweenHello;

	public EMHelloScheduler()
	{
		mSecondsBetweenHello = EMSettings.instance.FloatValue("seconds_between_hello", 0f);
	}

	public bool useAcceleratedScheduling { get; set; }

	public override void UpdateScheduling()
	{
		double interval = useAcceleratedScheduling ? 0 : mSecondsBetweenHello;
		if (EMClock.instance.UntrustedSecondsSince1970() - mHelloTimer >= interval + BackoffSeconds())
		{
			ForceScheduling(null);
		}
	}

	public override void ForceScheduling(object data)
	{
		mHelloTimer = EMClock.instance.UntrustedSecondsSince1970();
		if (mHelloRequest != null)
		{
			return;
		}
		useAcceleratedScheduling = false;
		mHelloRequest = CreateAndSendRequest("Hello", new List<object>());
		mHelloRequest.requestFinished += OnHelloRequestFinished;
		mHelloRequest.requestFailed += OnHelloRequestFailed;
	}

	private void OnHelloRequestFinished(EMGameServerRequest request, List<EMGameServerRequestEnvelope> envelopes)
	{
		mHelloRequest = null;
		if (envelopes[0].status >= 0)
		{
			mNetworkService.helloReceived = true;
			mNetworkService.ParseHelloResponse(envelopes[0]);
		}
	}

	private void OnHelloRequestFailed(EMGameServerRequest request, EMGameServerRequestError error)
	{
		mHelloRequest = null;
		mNetworkService.helloReceived = false;
		// On -23 the durable name is dropped, on -22 the ephemeral one, and the Hello is sent
		// again with the next name in line (with none, the server gives new ones).
		if (error.code == -23)
		{
			EMGame.mainGame.account.durableName = null;
			ForceScheduling(null);
		}
		else if (error.code == -22)
		{
			EMGame.mainGame.account.ephemeralName = null;
			ForceScheduling(null);
		}
		EMGame.mainGame.GetComponent<ClientOutOfDateErrorHandler>().HandleOutOfDateError(error);
	}
}
