/*
 * Bridges Unity to an Android Java class that shows mail, SMS and contact-picker dialogs. Awake
 * hands that class this GameObject's name first, so results can come back to this object by name.
 * Each Show method opens a short-lived AndroidJavaClass handle for one static call. Results arrive
 * later through the private one-string handlers, and each raises its matching public event only
 * when something is subscribed.
 */
using UnityEngine;

public class EMNativeDialogInterface : MonoBehaviour {
	public delegate void EMNativeDialogInterfaceEmailSent ();
	public event EMNativeDialogInterfaceEmailSent emailSent;
	
	public delegate void EMNativeDialogInterfaceEmailFailed ();
	public event EMNativeDialogInterfaceEmailFailed emailFailed;
	
	public delegate void EMNativeDialogInterfaceSMSSent ();
	public event EMNativeDialogInterfaceSMSSent smsSent;
	
	public delegate void EMNativeDialogInterfaceSMSFailed ();
	public event EMNativeDialogInterfaceSMSFailed smsFailed;

	public delegate void EMNativeDialogInterfaceContactSelected (string email);
	public event EMNativeDialogInterfaceContactSelected contactSelected;

	public delegate void EMNativeDialogInterfaceContactSelectionFailed ();
	public event EMNativeDialogInterfaceContactSelectionFailed contactSelectionFailed;
	
	/// <summary>
	/// Must run before any dialog is shown, since the name passed here is where native results are
	/// sent.
	/// </summary>
	private static void EMNativeDialogInterfaceSetup(string listeningGameObjectName) {
		using (var nativeInterfaceClass = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMNativeDialogInterface")) {
			nativeInterfaceClass.CallStatic("Setup", listeningGameObjectName);
		}
	}
	
	/// <summary>
	/// The native int result becomes ShowMailDialog's bool, where 0 means false and any other value
	/// means true.
	/// </summary>
	private static int EMNativeDialogInterfaceShowMailDialog(string subject, string body, string recipient) {
		using (var nativeInterfaceClass = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMNativeDialogInterface")) {
			return nativeInterfaceClass.CallStatic<int>("ShowMailDialog", subject, body, recipient);
		}
	}

	/// <summary>
	/// The Java call returns nothing, so this reports 1 regardless and ShowSMSDialog always returns
	/// true.
	/// </summary>
	private static int EMNativeDialogInterfaceShowSMSDialog(string body) {
		using (var nativeInterfaceClass = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMNativeDialogInterface")) {
			nativeInterfaceClass.CallStatic("ShowSMSDialog", body);
			return 1;
		}
	}
	
	private static void EMNativeDialogInterfaceShowContactList() {
		using (var nativeInterfaceClass = new AndroidJavaClass("com.melrarex.rnlt.androidplugins.EMNativeDialogInterface")) {
			nativeInterfaceClass.CallStatic("ShowContactList");
		}
	}
	
	/// <summary>
	/// Registering in Awake means the name is set before any other script's Start can ask for a
	/// dialog.
	/// </summary>
	void Awake() {
		EMNativeDialogInterfaceSetup(gameObject.name);
	}
	
	public bool ShowMailDialog(string subject, string body, string recipient) {
		int result = EMNativeDialogInterfaceShowMailDialog(subject, body, recipient);
		return result != 0;
	}
	
	public bool ShowSMSDialog(string body) {
		int result = EMNativeDialogInterfaceShowSMSDialog(body);
		return result != 0;
	}

	public void ShowContactList() {
		EMNativeDialogInterfaceShowContactList();
	}
	
	/// <summary>
	/// dataStr is ignored here and in every handler except the contact one.
	/// </summary>
	private void EMNativeDialogInterfaceOnEmailFailed(string dataStr) {
		if (emailFailed != null) {
			emailFailed();
		}
	}
	
	private void EMNativeDialogInterfaceOnEmailSuccess(string dataStr) {
		if (emailSent != null) {
			emailSent();
		}
	}
	
	private void EMNativeDialogInterfaceOnSMSFailed(string dataStr) {
		if (smsFailed != null) {
			smsFailed();
		}
	}
	
	private void EMNativeDialogInterfaceOnSMSSuccess(string dataStr) {
		if (smsSent != null) {
			smsSent();
		}
	}

	/// <summary>
	/// The native string is forwarded as-is as the selected contact's email.
	/// </summary>
	private void EMNativeDialogInterfaceOnContactSelected(string dataStr) {
		if (contactSelected != null) {
			contactSelected(dataStr);
		}
	}

	private void EMNativeDialogInterfaceOnContactSelectionFailed(string dataStr) {
		if (contactSelectionFailed != null) {
			contactSelectionFailed();
		}
	}
}
