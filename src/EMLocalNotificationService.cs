using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EMLocalNotificationService
{
	public enum EMLocalNotificationServiceType
	{
		SYSTEM
	}

	public void EnableOSNotificationsOfType(EMLocalNotificationService.EMLocalNotificationServiceType type)
	{
	}

	public void EnableOSNotificationsOfType(eLocalNotificationEventType type)
	{
	}

	private static EMLocalNotificationService sInstance;
	public static EMLocalNotificationService instance
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = new EMLocalNotificationService();
			}
			return sInstance;
		}
	}

	public void Load()
	{
	}

	public void PushNotificationsForward(int n)
	{
	}

	public void Save()
	{
	}

	public void ScheduleBasicNotification(string message, int seconds, eLocalNotificationEventType type)
	{
	}

	public void ScheduleBasicNotification(string uid, string message, float secondsFromNow, Dictionary<string, object> userInfo, int badge)
	{
	}

	public void UnscheduleNotificationWithUID(string uid)
	{
	}

}
