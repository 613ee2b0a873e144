using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows one dialog at a time. Waiting dialogs are shown by priority (higher first, then in the
/// order they came), when canShowDialog allows it.
/// </summary>
public class EMDialogQueue
{
	public delegate bool EMDialogQueueCanShowDialog(EMModalDialog dialog);

	private static EMDialogQueue mMainQueue;
	public static EMDialogQueue mainQueue
	{
		get
		{
			if (mMainQueue == null)
			{
				mMainQueue = new EMDialogQueue();
			}
			return mMainQueue;
		}
	}

	public EMDialogQueueCanShowDialog canShowDialog { get; set; }

	// Waiting dialogs with their priorities, highest first.
	private List<KeyValuePair<EMModalDialog, int>> mQueue = new List<KeyValuePair<EMModalDialog, int>>();
	private EMModalDialog mCurrentDialog;

	public void ShowDialog(EMModalDialog dialog)
	{
		ShowDialog(dialog, 0);
	}

	public void ShowDialog(EMModalDialog dialog, int priority)
	{
		int index = 0;
		while (index < mQueue.Count && mQueue[index].Value >= priority)
		{
			++index;
		}
		mQueue.Insert(index, new KeyValuePair<EMModalDialog, int>(dialog, priority));
		ShowNextDialogInQueueIfPossible();
	}

	public bool AnyDialogsOpen()
	{
		return mCurrentDialog != null;
	}

	public void ShowNextDialogInQueueIfPossible()
	{
		if (mCurrentDialog != null || mQueue.Count == 0)
		{
			return;
		}
		EMModalDialog dialog = mQueue[0].Key;
		if (dialog == null)
		{
			mQueue.RemoveAt(0);
			ShowNextDialogInQueueIfPossible();
			return;
		}
		if (canShowDialog != null && !canShowDialog(dialog))
		{
			return;
		}
		mQueue.RemoveAt(0);
		mCurrentDialog = dialog;

		EMGame.mainGame.GetComponent<EMScreenDimmer>().MoveScreenDimmerToFront();
		dialog.transform.parent = UIRoot.list[0].transform;
		dialog.gameObject.SetActive(true);
		NGUITools.BringForward(dialog.gameObject);
	}

	public void DialogClosed(EMModalDialog dialog)
	{
		if (mCurrentDialog == dialog)
		{
			mCurrentDialog = null;
		}
		EMGame.mainGame.GetComponent<EMScreenDimmer>().SuggestDimmerNoLongerNecessary();
	}

	/// <summary>
	/// Before a scene change: the open dialog is force-closed, and waiting dialogs that are gone
	/// are dropped.
	/// </summary>
	public void CleanupStrandedDialogs()
	{
		if (mCurrentDialog != null)
		{
			mCurrentDialog.ForceClose();
		}
		mCurrentDialog = null;
		mQueue.RemoveAll(entry => entry.Key == null);
	}
}
