// Stand-in for Wwise (Audiokinetic's sound engine plug-in, AkSoundEngine): no sound is played; each
// bank is printed, and each event and game parameter (RTPC) the game sends is kept and printed.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public enum AKRESULT
{
	AK_NotImplemented = 0,
	AK_Success = 1,
	AK_Fail = 2
}

public static class AkSoundEngine
{
	private static readonly List<string> sEvents = new List<string>();
	private static readonly Dictionary<string, float> sRTPCValues = new Dictionary<string, float>();
	private static uint sLastPlayingID;
	private static uint sLastBankID;

	/// <summary>
	/// The events posted, in order (the last is the newest).
	/// </summary>
	public static readonly ReadOnlyCollection<string> events = sEvents.AsReadOnly();

	/// <summary>
	/// The last value set for each game parameter.
	/// </summary>
	public static readonly ReadOnlyDictionary<string, float> rtpcValues = new ReadOnlyDictionary<string, float>(sRTPCValues);

	public static AKRESULT LoadBank(string name, int memPoolId, out uint bankID)
	{
		bankID = ++sLastBankID;
		Debug.Log("AkSoundEngine: LoadBank " + name);
		return AKRESULT.AK_Success;
	}

	/// <summary>
	/// Posts the event; returns its playing ID.
	/// </summary>
	public static uint PostEvent(string eventName, GameObject go)
	{
		sEvents.Add(eventName);
		Debug.Log("AkSoundEngine: PostEvent " + eventName);
		return ++sLastPlayingID;
	}

	public static AKRESULT SetRTPCValue(string name, float value)
	{
		sRTPCValues[name] = value;
		Debug.Log("AkSoundEngine: SetRTPCValue " + name + " " + value.ToString(System.Globalization.CultureInfo.InvariantCulture));
		return AKRESULT.AK_Success;
	}
}
