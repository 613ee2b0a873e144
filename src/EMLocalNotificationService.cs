/*
 * Keeps each scheduled notification's uid, message, absolute fire time and badge. Each schedule
 * and cancel is passed to an Android plugin class through static calls. Save writes the list to a
 * binary file in the app's persistent data folder, and Load replaces the in-memory list with that
 * file's contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// Local notifications: keeps what is scheduled (saved with the game) and hands it to the device.
/// Nothing is scheduled while the player has turned notifications off.
/// </summary>
public class EMLocalNotificationService
{
	public enum EMLocalNotificationServiceType
	{
		SYSTEM
	}

	[Serializable]
	private class Notification
	{
		public string uid;
		public string message;
		public double fireTime;
		public int badge;
	}

	private static EMLocalNotificationService mInstance;
	public static EMLocalNotificationService instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = new EMLocalNotificationService();
			}
			return mInstance;
		}
	}

	private List<Notification> mNotifications = new List<Notification>();

	private static string SavePath
	{
		get { return Application.persistentDataPath + "/notifications"; }
	}

	public void EnableOSNotificationsOfType(EMLocalNotificationServiceType type)
	{
		Device("EnableNotifications", type.ToString());
	}

	public void EnableOSNotificationsOfType(eLocalNotificationEventType type)
	{
		Device("EnableNotifications", type.ToString());
	}

	public void ScheduleBasicNotification(string message, int seconds, eLocalNotificationEventType type)
	{
		// The event type's name becomes the uid, so each type has at most one scheduled
		// notification.
		ScheduleBasicNotification(type.ToString(), message, seconds, new Dictionary<string, object>(), 0);
	}

	public void ScheduleBasicNotification(string uid, string message, float secondsFromNow, Dictionary<string, object> userInfo, int badge)
	{
		if (!EMGame.mainGame.GetComponent<GameData>().playerProgression.notificationsEnabled)
		{
			return;
		}
		// Cancels any earlier notification with the same uid, so rescheduling replaces it instead
		// of adding a second one.
		UnscheduleNotificationWithUID(uid);
		Notification notification = new Notification();
		notification.uid = uid;
		notification.message = message;
		// Stored as an absolute time: now 1000 plus 60 gives 1060. The device gets the relative
		// seconds cut to an int, so 60.9 becomes 60.
		notification.fireTime = EMClock.instance.UntrustedSecondsSince1970() + secondsFromNow;
		notification.badge = badge;
		mNotifications.Add(notification);
		Device("ScheduleNotification", uid, message, (int)secondsFromNow, badge);
	}

	public void UnscheduleNotificationWithUID(string uid)
	{
		// The device is told to cancel only when the uid was in the list.
		if (mNotifications.RemoveAll(n => n.uid == uid) > 0)
		{
			Device("CancelNotification", uid);
		}
	}

	/// <summary>
	/// Moves every scheduled notification n seconds later.
	/// </summary>
	public void PushNotificationsForward(int n)
	{
		foreach (Notification notification in mNotifications)
		{
			// Only the stored times change; the device is not called.
			notification.fireTime += n;
		}
	}

	public void Save()
	{
		// FileMode.Create overwrites any earlier file.
		using (FileStream file = new FileStream(SavePath, FileMode.Create))
		{
			new BinaryFormatter().Serialize(file, mNotifications);
		}
	}

	public void Load()
	{
		// With no saved file, the current list is kept.
		if (File.Exists(SavePath))
		{
			using (FileStream file = new FileStream(SavePath, FileMode.Open))
			{
				mNotifications = (List<Notification>)new BinaryFormatter().Deserialize(file);
			}
		}
	}

	private static void Device(string method, params object[] args)
	{
		// Each call creates and disposes the Java class wrapper and passes args as the static
		// method's parameters.
		using (AndroidJavaClass plugin = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMLocalNotificationInterface"))
		{
			plugin.CallStatic(method, args);
		}
	}
}
