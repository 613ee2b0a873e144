/*
 * Persists the account, player progression and network scheduler data to a binary file under the
 * persistent data path, and reads them back in Awake. Saving writes /savegame and, every fifth
 * save, queues a copy to /savegame_backup two seconds later. Loading tries the main file and falls
 * back to the backup. File errors are logged and swallowed, and the local notification service is
 * saved or loaded after each attempt either way.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

/// <summary>
/// Serializes and deserializes the autosave game.
/// </summary>
public class SaveManager : MonoBehaviour {
    public void Save() {
        Save("/savegame");
    }

    public void SaveBackup() {
        Save("/savegame_backup");
    }

    /// <summary>
    /// Counts calls to Save(string), backup saves included, so the backup's own save restarts the
    /// count at 1.
    /// </summary>
    int mBackupCounter = 0;

    public void Save(string saveFileName) {
        Dictionary<string, object> saveDictionary = new Dictionary<string, object>();
        EMAccount account = GetComponent<EMGame>().account;
        PlayerProgression progression = GetComponent<GameData>().playerProgression;

        saveDictionary["account"] = account;
        saveDictionary["progression"] = progression;
        saveDictionary["schedulers"] = new EMSerializableDictionary<string, object>(EMNetworkService.instance.SaveSchedulerData());

        Debug.Log ("Saving Game...");
        FileStream file = null;
        try {
            using (file = new FileStream(Application.persistentDataPath + saveFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None)) {
                BinaryFormatter bf = new BinaryFormatter();
                EMSerializableDictionary<string, object> serializableDictionary = new EMSerializableDictionary<string, object>(saveDictionary);
                // The whole dictionary, including the account and progression objects, goes
                // through BinaryFormatter, so those types must be serializable for a save to
                // succeed.
                bf.Serialize(file,  serializableDictionary);
                file.Close();
                Debug.Log ("Success!");
            }
        } catch (System.Exception e) {
            Debug.Log ("Failure: " + e.Message);        
        } finally {
            if (file != null) {
                file.Dispose();
            }
        }

        // Runs even when the file write failed.
        EMLocalNotificationService.instance.Save();

        ++mBackupCounter;
        // Example: saves one to four only count; the fifth resets the counter and schedules
        // SaveBackup, whose save then counts as one.
        if (mBackupCounter == 5) {
            mBackupCounter = 0;
            Invoke("SaveBackup", 2.0f);
        }
    }

    public void Load() {
        if (!TryLoad("/savegame")) {
            TryLoad("/savegame_backup");
        }
    }

    public bool TryLoad(string saveFilename) {
        bool success = false;
        Debug.Log ("Loading game...");

        FileStream file = null;
        try {
            using (file = new FileStream(Application.persistentDataPath + saveFilename, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                BinaryFormatter bf = new BinaryFormatter();
                EMSerializableDictionary<string, object> objectDictionary = (EMSerializableDictionary<string, object>) bf.Deserialize(file);
                if (objectDictionary != null && objectDictionary.dictionary != null) {
                    object progression = null;
                    object account = null;
                    objectDictionary.dictionary.TryGetValue("account", out account);
                    objectDictionary.dictionary.TryGetValue("progression", out progression);
        
                    // A file missing either entry leaves the current account and progression in
                    // place and counts as a failure, so Load falls back to the backup.
                    if (account == null || progression == null) {
                        Debug.Log("Failure. Reason Unknown.");
                    } else {
                        GetComponent<EMGame>().account = (EMAccount) account;
                        GetComponent<GameData>().playerProgression = (PlayerProgression) progression;
                    }
                    object schedulers = null;
                    // Scheduler data is restored whenever present, even when the account or
                    // progression was missing.
                    if (objectDictionary.dictionary.TryGetValue("schedulers", out schedulers)) {
                        EMNetworkService.instance.RestoreSchedulerData(((EMSerializableDictionary<string, object>) schedulers).dictionary);
                    }
                    Debug.Log ("Success!");
                    success = account != null && progression != null;
                } else {
                    Debug.Log ("Failure. Reason Unknown.");
                }
            }
        } catch (System.Exception e) {
            Debug.Log ("Failure: " + e.Message);            
        } finally {
            if (file != null) {
                file.Dispose();
            }
        }

        // Runs after every attempt, so a fallback load calls it twice.
        EMLocalNotificationService.instance.Load();
        return success;
    }

    /// <summary>
    /// Loading in Awake makes saved progression available before other components' Start methods
    /// read it.
    /// </summary>
    void Awake() {
        Load();
    }

    void Update() {
        if (Input.GetKeyUp(KeyCode.S)) { // debug key for save()
            Save();
        }
    }
}
