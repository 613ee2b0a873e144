/*
 * Sends a request to the game server for a stored game snapshot and handles the reply.
 * GenerateAndSendDownloadRequest builds a "DownloadSnapshot" request from the account's names and
 * queues it. DownloadSnapshotFinished then reads the status of the first returned envelope and
 * decodes, saves and logs on success. A status of -2 counts as nothing to transfer, and any other
 * failure shows an error.
 */
using UnityEngine;
using System.Collections.Generic;

public class DownloadSnapshotHelper
{
    public static EMGameServerRequest GenerateAndSendDownloadRequest()
    {
        // Drops every queued request except the one already in flight, so the download is not
        // stuck behind older pending requests.
        EMGameServerRequestQueue.mainQueue.ClearQueueExceptCurrent();

        EMGameServerRequest request = new EMGameServerRequest(EMGame.mainGame.account.ephemeralName,
                                                              EMGame.mainGame.account.durableName);
        request.AddEnvelope("DownloadSnapshot", "transfer");
        EMGameServerRequestQueue.mainQueue.SendRequest(request);

        return request;
    }

    public static bool DownloadSnapshotFinished(List<EMGameServerRequestEnvelope> envelopes, bool clearOldProgress)
    {
        // Only the first envelope is examined; an empty list makes this index throw.
        EMGameServerRequestEnvelope responseEnvelope = envelopes[0];

        //envelope has payload of snapshot, serialized
        bool success = false;

        // Kept so that whatever decoding writes to authenticatorName is overwritten with the value
        // from before the download.
        string authName = EMGame.mainGame.account.authenticatorName;

        if (responseEnvelope.status >= 0)
        {
            string snapshot = null;

            // The decoder gets the whole payload list below; the first element is used only to
            // test that a non-empty snapshot came back.
            if (responseEnvelope.payload.Count > 0)
            {
                snapshot = (string)responseEnvelope.payload[0];
            }

            if (snapshot != null && snapshot.Length > 0)
            {
                GameStateDecoder decoder = new GameStateDecoder();
                decoder.DecodeSnapshots(responseEnvelope.payload, clearOldProgress);

                success = true;
            }
            else //no snapshot back, but still a success status
            {
                // Any status of zero or above counts as success, even with no snapshot, so the
                // save and log below still run.
                success = true;
            }

            EMGame.mainGame.account.authenticatorName = authName;

            EMGame.mainGame.GetComponent<SaveManager>().Save();

            EMFlurryInterface.LogEvent("game_transferred");
        }
        else if (responseEnvelope.status == -2)
        {
            EMFlurryInterface.LogEvent("game_transfer_noop");
        }
        else
        {
            EMGame.mainGame.ShowStartOfGameError("[GAME_TRANSFER_FAILED]");
            EMFlurryInterface.LogEvent("game_transfer_failed");
        }

        return success;
    }
}
