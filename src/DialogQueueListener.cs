using UnityEngine;

/// <summary>
/// Decides whether the main dialog queue may show a given dialog right now.
/// </summary>
public class DialogQueueListener : MonoBehaviour {

    void Start() {
        // This replaces any earlier predicate on the shared queue. The last listener to start
        // decides for every dialog.
        EMDialogQueue.mainQueue.canShowDialog = CanShowDialog;
    }

    bool CanShowDialog(EMModalDialog dialog) {
        if (EMGame.mainGame.GetComponent<EMSceneTransitioner>().IsTransitioning()) return false;  // never allow dialogs while a loading screen is visible.
        if (Application.loadedLevelName.Contains("FrontLoader")) return false; // no dialogs during the frontloader

        if (!dialog.canShowDuringCinematic) {
            // The tutorial and the DISABLE_DIALOGS check apply only to dialogs that can't show
            // during a cinematic.
            if (Application.loadedLevelName.StartsWith("Level_T001") || EMGame.mainGame.GetComponent<CinematicManager>().IsCinematicControlVariableSet("DISABLE_DIALOGS")) { // Special case, can't show dialogs during tutorial.
                return false;
            }
        }

        // Scenes without a Level object or SimFlowController skip the simulation check.
        GameObject levelObject = GameObject.Find("Level");
        if (levelObject != null) {
            SimFlowController controller = levelObject.GetComponent<SimFlowController>();
            if (controller != null && !(controller.AreDialogsSafe())) { // no dialogs while doing a simulation.
                return false;
            }
        }
        return true;
    }
}
