using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Uploads snapshots on a timer. An upload asked for during another one is sent once the current
/// one ends.
/// </summary>
public abstract class EMSnapshotUploadScheduler : EMNetworkMessageScheduler
{
	private EMGameServerRequest mSnapshotUploadRequest;
	private double mSnapshotUploadTimer;
	private bool mUploadRequestedWhileUploading;

	double mSecondsBetweenSnapshotUpload;

	protected abstract List<object> EncodeSnapshot();

	public EMSnapshotUploadScheduler() {
		mSecondsBetweenSnapshotUpload = EMSettings.instance.FloatValue("seconds_between_snapshot_upload", 0f);
	}

	public bool CanSendSnapshotImmediately() {
		return mSnapshotUploadRequest == null && mNetworkService.helloReceived;
	}

	private void SendRequest() {
		if (mSnapshotUploadRequest != null) {
			// Many calls during one upload collapse into one follow-up upload.
			mUploadRequestedWhileUploading = true;
			return;
		}

		// Check to see if we are connected. If not, we cannot know if this is the first upload.
		// Please see comments on License Server's "upload_snapshot.py".
		if (!mNetworkService.helloReceived) {
			return;
		}

		EMGame game = EMGame.mainGame;
		// For upload request, increment *tentative* snapshot version and
		// upload it as our intention. This is the only place that we do so.
		// Snapshot version in the local account remains unchanged until
		// the server tells us that the intention was successfully committed.
		++game.account.snapshotVersion;

		// Now encode the snapshot with the tentative snapshot version.
		List<object> envelope = EncodeSnapshot();

		// restore snapshotVersion.
		--game.account.snapshotVersion;

		// If the envelope is empty, that means snapshots are identical.
		if (envelope == null || envelope.Count == 0) {
			Debug.Log("Snapshot upload aborted: snapshots are identical.");
			return;
		}

		Dictionary<string, string> snapshots = new Dictionary<string, string>();
		// The envelope alternates snapshot value then name; an odd count would index past its end.
		for (int x = 0; x < envelope.Count; x += 2) {
			snapshots[(string)envelope[x + 1]] = (string)envelope[x];
		}

		mSnapshotUploadRequest = CreateAndSendRequest("UploadSnapshot", envelope);
		mSnapshotUploadRequest.extraData = snapshots;
		mSnapshotUploadRequest.requestFinished += OnSnapshotUploadRequestFinished;
		mSnapshotUploadRequest.requestFailed += OnSnapshotUploadRequestFailed;
	}

	public override void UpdateScheduling()
	{
		if (EMClock.instance.UntrustedSecondsSince1970() - mSnapshotUploadTimer >= mSecondsBetweenSnapshotUpload + BackoffSeconds()) {
			mSnapshotUploadTimer = EMClock.instance.UntrustedSecondsSince1970();
			SendRequest();
		}
	}

	/// <summary>
	/// Restarts the interval so the timer does not send another upload right after this one.
	/// </summary>
	public override void ForceScheduling(System.Object data) {
		mSnapshotUploadTimer = EMClock.instance.UntrustedSecondsSince1970();
		SendRequest();
	}

	// All of the information in the extraData is not guaranteed to be stored by the server.
	// The only thing we know at this point is that the server now has the updated snapshot version.
	private void OnSnapshotUploadRequestFinished(EMGameServerRequest request, List<EMGameServerRequestEnvelope> envelopes) {
		Debug.Log("Snapshot upload finished");
		EMGameServerRequestEnvelope envelope = envelopes[0];
		if (envelope.status >= 0) {
			EMGame game = EMGame.mainGame;
			// Notice that the server has updated snapshot version.
			++game.account.snapshotVersion;

			// [WHY]
			// There are two reasons for snapshot-by-snapshot uploading confirmation:
			// 1. The upload mechanism is snapshot-by-snapshot so confirmation is also done per snapshot.
			// 2. Some snapshots can be either temporaryRequired (version 0)
			//    or non-temporaryRequired (version >= 1).
			game.account.UpdateLastUploadedSnapshots((Dictionary<string, string>)request.extraData);
		}

		mSnapshotUploadRequest = null;
		// SendRequest runs before the flag is cleared, so a queued follow-up that starts here is
		// not repeated afterwards.
		if (mUploadRequestedWhileUploading) {
			SendRequest();
			mUploadRequestedWhileUploading = false;
		}
	}

	// The most frequent failure would be caused by losing network connection,
	// in which case we will attempt again via the heartbeat.
	private void OnSnapshotUploadRequestFailed(EMGameServerRequest request, EMGameServerRequestError error) {
		Debug.LogWarning("Snapshot upload failed");

		EMGame.mainGame.GetComponent<ClientOutOfDateErrorHandler>().HandleOutOfDateError(error);

		mSnapshotUploadRequest = null;
		if (mUploadRequestedWhileUploading) {
			SendRequest();
			mUploadRequestedWhileUploading = false;
		}
	}

	public override void SaveSchedulerData(Dictionary<string, object> schedulerData) {
		// Only the timer is saved, overwriting whatever the base class would store.
		schedulerData[this.GetType().FullName] = mSnapshotUploadTimer;
	}

	public override void RestoreSchedulerData(Dictionary<string, object> schedulerData) {
		if (schedulerData.ContainsKey(this.GetType().FullName)) {
			mSnapshotUploadTimer = (double)schedulerData[this.GetType().FullName];
		}
		// A timer of zero, whether unset or restored as zero, is set to now so the first upload
		// waits a full interval.
		if (Mathf.Approximately((float)mSnapshotUploadTimer, 0)) {
			mSnapshotUploadTimer = EMClock.instance.UntrustedSecondsSince1970();
		}
	}
}
