/*
 * Keeps a list of callbacks for each event name, in the order they were registered. Firing a name
 * calls each of its callbacks with the name and the data. A name with no registrations is ignored.
 */
using System.Collections.Generic;

/// <summary>
/// Global string-keyed event bus.
/// </summary>
public class EMEventDispatcher
{
	public delegate void EMEventListener(string eventName, object data);

	private static EMEventDispatcher mInstance;
	public static EMEventDispatcher instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = new EMEventDispatcher();
			}
			return mInstance;
		}
	}

	private Dictionary<string, List<EMEventListener>> mListeners = new Dictionary<string, List<EMEventListener>>();

	public void RegisterEventListener(string eventName, EMEventListener listener)
	{
		List<EMEventListener> listeners;
		if (!mListeners.TryGetValue(eventName, out listeners))
		{
			listeners = new List<EMEventListener>();
			mListeners[eventName] = listeners;
		}
		// There is no duplicate check, so a listener registered twice is called twice per event
		// and needs two unregisters.
		listeners.Add(listener);
	}

	public void UnregisterEventListener(string eventName, EMEventListener listener)
	{
		List<EMEventListener> listeners;
		if (mListeners.TryGetValue(eventName, out listeners))
		{
			// Only the first matching entry is removed; an unknown name or listener changes
			// nothing.
			listeners.Remove(listener);
		}
	}

	public void FireEvent(string eventName, object data)
	{
		List<EMEventListener> listeners;
		if (mListeners.TryGetValue(eventName, out listeners))
		{
			// A copy, so listeners may register or unregister while the event is handled.
			foreach (EMEventListener listener in listeners.ToArray())
			{
				listener(eventName, data);
			}
		}
	}
}
