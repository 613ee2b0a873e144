using UnityEngine;

public class ClientOutOfDateErrorHandler : MonoBehaviour {

    // Handles error events for our game server requests.
    // Returns true if handled, false otherwise. This allows
    // EMGame to do its own handling.
   public bool HandleOutOfDateError(EMGameServerRequestError error) {
        
        // The update dialog is shown at most once per saved progression. After that every error,
        // including -1001, returns false and is left to the caller.
        if (!EMGame.mainGame.GetComponent<GameData>().playerProgression.appUpdateDialogShown) {
            if (error.code == -1001)
            {
                Debug.LogWarning("App Update Available");
                EMDialogCreator dialogCreator = EMGame.mainGame.GetComponent<EMDialogCreator>();
                EMModalDialog modal = dialogCreator.CreateDialog("AppUpdateDialog");
                EMDialogQueue.mainQueue.ShowDialog(modal, 0);
                EMGame.mainGame.GetComponent<GameData>().playerProgression.appUpdateDialogShown = true;
                return true;
            }
        }
        return false;
    }
}
