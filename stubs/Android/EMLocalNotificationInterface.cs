// Stand-in for the device's local notifications, as the Java plug-in
// com.melrarex.rnlt.androidplugins.EMLocalNotificationInterface would hand them to Android.
// A plain stand-in: it prints what it is told.
namespace com.melrarex.rnlt.androidplugins
{
	public static class EMLocalNotificationInterface
	{
		public static void EnableNotifications(string type)
		{
			UnityEngine.Debug.Log("Notifications enabled: " + type);
		}

		public static void ScheduleNotification(string uid, string message, int secondsFromNow, int badge)
		{
			UnityEngine.Debug.Log("Notification " + uid + " scheduled in " + secondsFromNow + " s: " + message);
		}

		public static void CancelNotification(string uid)
		{
			UnityEngine.Debug.Log("Notification " + uid + " cancelled");
		}
	}
}
