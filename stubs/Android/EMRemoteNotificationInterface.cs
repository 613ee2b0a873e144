// Stand-in for the Java plug-in com.melrarex.rnlt.androidplugins.EMRemoteNotificationInterface
// (GCM push registration). A plain stand-in: it reaches no server; the device makes its own
// registration id and hands it back as the Java side does, with
// UnitySendMessage("EMGame", "EMRemoteNotificationInterfaceRegistrationSucceeded", id), which
// EMGame passes on to EMNetworkService.UpdateDeviceToken.
using System;
using System.Collections.Generic;

namespace com.melrarex.rnlt.androidplugins
{
	public static class EMRemoteNotificationInterface
	{
		/// <summary>
		/// The object that holds EMGame. The Java side sends to this fixed name, so the scene must
		/// name the game object so.
		/// </summary>
		public const string ListeningObjectName = "EMGame";
		public const string RegistrationSucceededMethod = "EMRemoteNotificationInterfaceRegistrationSucceeded";

		private static readonly object sLock = new object();
		// One registration id per device (save folder) for the life of the process.
		private static readonly Dictionary<string, string> sRegistrationIds = new Dictionary<string, string>();

		public static void RegisterForRemoteNotifications(string senderId)
		{
			string device = UnityEngine.Application.persistentDataPath;
			string registrationId;
			lock (sLock)
			{
				if (!sRegistrationIds.TryGetValue(device, out registrationId))
				{
					registrationId = "APA91b" + Guid.NewGuid().ToString("N");
					sRegistrationIds[device] = registrationId;
				}
			}
			UnityEngine.Debug.Log("Registered for push notifications (" + senderId + "): " + registrationId);
			com.unity3d.player.UnityPlayer.UnitySendMessage(ListeningObjectName, RegistrationSucceededMethod, registrationId);
		}
	}
}
