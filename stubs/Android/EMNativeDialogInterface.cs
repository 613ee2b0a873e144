// Stand-in for the Java plug-in com.melrarex.rnlt.androidplugins.EMNativeDialogInterface (the
// system mail composer). A plain stand-in: this device has no mail app.
namespace com.melrarex.rnlt.androidplugins
{
	public static class EMNativeDialogInterface
	{
		private static string sListeningObjectName;

		/// <summary>
		/// The object that would get the EMNativeDialogInterfaceOn... answers.
		/// </summary>
		public static void Setup(string listeningGameObjectName)
		{
			sListeningObjectName = listeningGameObjectName;
		}

		/// <summary>
		/// 0: the mail composer could not be shown (FeedbackDialog then offers its own feedback
		/// entry). No answer follows, so emailSent and emailFailed stay quiet.
		/// </summary>
		public static int ShowMailDialog(string subject, string body, string recipient)
		{
			UnityEngine.Debug.Log("no mail app on this device");
			return 0;
		}
	}
}
