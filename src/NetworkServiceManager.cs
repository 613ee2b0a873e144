using UnityEngine;

/// <summary>
/// Connects the game to its server: points the requests at the server the settings name,
/// registers the schedulers (before the save is loaded, so that their data can be restored) and
/// runs them each frame, and keeps on the account, saved, the names the server gives it.
/// </summary>
public class NetworkServiceManager : MonoBehaviour
{
	private void Awake()
	{
		EMSettings settings = EMSettings.instance;
		EMGameServerRequest.hostName = settings.StringValue("server_host");
		EMGameServerRequest.useSSL = settings.IntValue("server_use_ssl") == 1;
		EMGameServerRequest.messagePrefix = settings.StringValue("server_message_prefix");
		EMGameServerRequest.titleKey = settings.StringValue("server_title_key");
		EMGameServerRequest.titleStamp = settings.StringValue("server_title_stamp");
		EMGameServerRequest.identityTupleUpdated += OnIdentityTupleUpdated;
		EMGameServerRequest.maintenanceModeEnabled += OnMaintenanceModeEnabled;

		EMNetworkService service = EMNetworkService.instance;
		service.AddScheduler(new EMHelloScheduler());
		service.AddScheduler(new SnapshotUploadScheduler());
		service.AddScheduler(new SnapshotDownloadScheduler());
		service.AddScheduler(new IAPScheduler());
		// The download runs only when the server asks for it (needSnapshotDownload), not on its timer.
		service.DisableScheduler<SnapshotDownloadScheduler>();
	}

	private void OnDestroy()
	{
		EMGameServerRequest.identityTupleUpdated -= OnIdentityTupleUpdated;
		EMGameServerRequest.maintenanceModeEnabled -= OnMaintenanceModeEnabled;
	}

	private void Update()
	{
		EMNetworkService service = EMNetworkService.instance;
		EMAccount account = EMGame.mainGame.account;
		// A new player has no names yet, which holds every scheduler back; the first Hello gets them.
		if (account.ephemeralName == null && account.durableName == null && service.ShouldSendNetworkMessages())
		{
			service.Scheduler<EMHelloScheduler>().UpdateScheduling();
		}
		else
		{
			service.UpdateScheduling();
		}
	}

	public void ChangeAuthenticator(string email)
	{
		EMGame.mainGame.account.authenticatorName = email;
		GetComponent<SaveManager>().Save();
	}

	private void OnIdentityTupleUpdated(EMIdentityTuple identity)
	{
		EMAccount account = EMGame.mainGame.account;
		account.ephemeralName = identity.ephemeralName;
		account.durableName = identity.durableName;
		account.authenticatorName = identity.authenticatorName;
		GetComponent<SaveManager>().Save();
	}

	private void OnMaintenanceModeEnabled()
	{
		EMGame.mainGame.ShowStartOfGameError("[ACCOUNT_UNDER_MAINTENANCE]");
	}
}
