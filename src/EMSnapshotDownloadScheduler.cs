/*
 * Periodically asks the game server for account snapshots and hands the results to subclass hooks.
 * UpdateScheduling calls SendRequest once the interval plus backoff has passed. SendRequest picks
 * the identity from the live account or the pasteboard and allows only one download in flight.
 * When a download finishes, the subclass gets the snapshot or an empty notice, push registration
 * is refreshed and a hello is forced. On certain error codes, the stale identity is cleared and
 * the request is sent again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public abstract class EMSnapshotDownloadScheduler : EMNetworkMessageScheduler
{
	private EMGameServerRequest mSnapshotDownloadRequest;
	private double mSnapshotDownloadTimer;

	double mSecondsBetweenSnapshotDownload;

	protected abstract string DurableNameFromPasteboard();
	protected abstract string EphemeralNameFromPasteboard();
	protected abstract List<object> SnapshotsToDownload();
	protected abstract void LoginRequired();
	protected abstract void SnapshotDownloaded(List<EMGameServerRequestEnvelope> envelopes);
	protected abstract void EmptySnapshotDownloaded();
	protected abstract void ClearDurableNameFromPasteboard();
	protected abstract void ClearEphemeralNameFromPasteboard();

	public EMSnapshotDownloadScheduler() {
		mSecondsBetweenSnapshotDownload = EMSettings.instance.FloatValue("seconds_between_snapshot_download", 0f);
	}

	protected void SendRequest() {
		// mSnapshotDownloadRequest is the in-flight guard; both the finish and fail handlers clear
		// it.
		if (mSnapshotDownloadRequest != null) {
			return;
		}

		EMGame game = EMGame.mainGame;
		string ephemeralName = game.account.ephemeralName;
		string durableName = null;
		// The order is the account durable name, then the pasteboard durable name, then the
		// pasteboard ephemeral name, which replaces the account's; once one matches, the rest are
		// not consulted.
		if (!String.IsNullOrEmpty(game.account.durableName)) {
			durableName = game.account.durableName;
		} else if (!String.IsNullOrEmpty(DurableNameFromPasteboard())) {
			durableName = DurableNameFromPasteboard();
		} else if (!String.IsNullOrEmpty(EphemeralNameFromPasteboard())) {
			ephemeralName = EphemeralNameFromPasteboard();
		}

		// one of ephemeralName or durableName must be filled in
		if (durableName != null || ephemeralName != null) {
			EMGameServerRequest request = new EMGameServerRequest(ephemeralName, durableName);
			request.AddEnvelope("DownloadSnapshot", SnapshotsToDownload(), 1);
			request.requestFailed += OnDownloadRequestFailed;
			request.requestFinished += OnDownloadRequestFinished;
			mSnapshotDownloadRequest = request;
			SendRequest(request);
		} else {
			LoginRequired();
		}
	}

	private void OnDownloadRequestFinished(EMGameServerRequest request, List<EMGameServerRequestEnvelope> envelopes) {
		EMGameServerRequestEnvelope envelope = envelopes[0];
		// Any non-negative status counts as a snapshot and -2 means the server had none; other
		// negative statuses only reach the hello step below.
		if (envelope.status >= 0) {
			// successfully downloaded snapshot
			SnapshotDownloaded(envelopes);
			ReregisterForPushNotifications();
		} else if (envelope.status == -2) {
			// successful but empty download
			EmptySnapshotDownloaded();
			ReregisterForPushNotifications();
		}

		EMHelloScheduler helloScheduler = mNetworkService.Scheduler<EMHelloScheduler>();
		// hello soon, so the account information is updated
		helloScheduler.useAcceleratedScheduling = true;
		mNetworkService.ForceScheduling<EMHelloScheduler>(null);

		// re-register for push notifications, or else we can get in a state where APNS token registration doesn't happen
		// after you have logged in for the first time with a given device
		EMGame.mainGame.RegisterForRemoteNotifications();
		mSnapshotDownloadRequest = null;
	}

	private void OnDownloadRequestFailed(EMGameServerRequest request, EMGameServerRequestError error) {
		// The guard is cleared first so the immediate retries below are not blocked.
		mSnapshotDownloadRequest = null;
		EMGame game = EMGame.mainGame;
		// Error -23 drops the durable name from wherever it came, and -22 or -28 drops the
		// pasteboard ephemeral name; SendRequest then retries at once with the next identity in
		// order, while other codes wait for the timer.
		if (error.code == -23) {
			if (game.account.durableName != null) {
				game.account.durableName = null;
			} else {
				ClearDurableNameFromPasteboard();
			}
			SendRequest();
		} else if (error.code == -22 || error.code == -28) {
			ClearEphemeralNameFromPasteboard();
			SendRequest();
		}
	}

	public override void UpdateScheduling()
	{
		if (EMClock.instance.UntrustedSecondsSince1970() - mSnapshotDownloadTimer >= mSecondsBetweenSnapshotDownload + BackoffSeconds()) {
			mSnapshotDownloadTimer = EMClock.instance.UntrustedSecondsSince1970();
			SendRequest();
		}
	}

	protected void ReregisterForPushNotifications() {
		EMGame game = EMGame.mainGame;
		// invalidate APNS token
		game.account.apnsToken = null;
		// we should re-register our APNS token now
		game.RegisterForRemoteNotifications();
	}

	/// <summary>
	/// With the timer at zero, elapsed time exceeds any interval, so the next UpdateScheduling call
	/// sends at once.
	/// </summary>
	public void ResetTimer() {
		mSnapshotDownloadTimer = 0;
	}
}
