/*
 * Supplies the upload payload by encoding the game against the account's last uploaded snapshots.
 */
using UnityEngine;

public class SnapshotUploadScheduler : EMSnapshotUploadScheduler 
{
	protected override System.Collections.Generic.List<object> EncodeSnapshot()
	{
		GameStateEncoder encoder = new GameStateEncoder();
		return encoder.EncodeGame(EMGame.mainGame.account.lastUploadedSnapshots);
	}
}
