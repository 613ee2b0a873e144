/*
 * Keeps at most one dimmer overlay under the first NGUI root. MoveScreenDimmerToFront creates it
 * from the prefab when none exists and raises it, while SuggestDimmerNoLongerNecessary destroys it
 * only once no menu or dialog is open.
 */
using UnityEngine;

public class EMScreenDimmer : MonoBehaviour {
		public GameObject screenDimmerPrefab;
		GameObject mScreenDimmer;
	
		public void SuggestDimmerNoLongerNecessary() {
			EMMenuStack menuStack = EMGame.mainGame.GetComponent<EMMenuStack>();
			EMDialogQueue dialogQueue = EMDialogQueue.mainQueue;
			if ((!menuStack.AnyMenusOpen()) && (!dialogQueue.AnyDialogsOpen()) && (mScreenDimmer != null)) {
				Destroy(mScreenDimmer);
				// Clearing the field lets the next MoveScreenDimmerToFront call build a fresh
				// instance.
				mScreenDimmer = null;
			}
		}
	
		public void MoveScreenDimmerToFront() {
			if ((mScreenDimmer == null) && (screenDimmerPrefab != null)) {
				UIRoot root = UIRoot.list[0];
				mScreenDimmer = NGUITools.AddChild(root.gameObject, screenDimmerPrefab);
				mScreenDimmer.name = "DialogScreenDimmer";
			}
			NGUITools.BringForward(mScreenDimmer);
		}
}
