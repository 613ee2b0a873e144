using System;

/// <summary>
/// Wall-clock time. The device clock is untrusted; the server's time from Hello makes the clock
/// trusted.
/// </summary>
public class EMClock
{
	private static EMClock mInstance;
	public static EMClock instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = new EMClock();
			}
			return mInstance;
		}
	}

	private bool mHasTrustedTime;

	public double UntrustedSecondsSince1970()
	{
		return (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
	}

	public void SetServerTime(double serverTime)
	{
		mHasTrustedTime = true;
	}

	public bool HasTrustedTime()
	{
		return mHasTrustedTime;
	}
}
