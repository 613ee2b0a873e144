/*
 * Wraps the Wwise sound engine behind the SoundPlayer interface, with a no-op fallback used while
 * no SoundManager has woken. The manager loads its bank and mirrors the player's SFX setting
 * through the Volume_SFX parameter on each SFX_VOLUME_CHANGED event. It also polls every frame to
 * turn music on or off, and filters music events so the same track is not posted twice in a row.
 */
using System;
using UnityEngine;

public interface SoundPlayer {
    void PostEvent(String eventName);
    void SetVariable(String variableName, float value);
    bool LimitSFX();
}

public class DummySoundManager : SoundPlayer {

    public void PostEvent(String eventName) {}
    
    public void SetVariable(String variableName, float value) {}
    
    public bool LimitSFX() { return false; }
    
}

public class SoundManager : MonoBehaviour, SoundPlayer {

    private static SoundManager mMainSoundManager = null;
    
    /// <summary>
    /// Each access before Awake returns a new DummySoundManager, so callers can post sounds at any
    /// time without a null check.
    /// </summary>
    public static SoundPlayer mainSoundManager {
        get {
            if (mMainSoundManager == null) {
                return new DummySoundManager();
            } else {
                return mMainSoundManager;
            }
        }
    }
    
    private String mCurrentMusic;
    private bool mMusicEnabled;
    private bool mLimitSFX;
    
	void Awake () {
        mMainSoundManager = this;
    }

	// Use this for initialization
	void Start () {
        Setup();
	}

    public void Setup() {
        uint bankID;
        var loadingResult = AkSoundEngine.LoadBank("Soundbank_01.bnk", -1, out bankID);
        if (loadingResult == AKRESULT.AK_Success) {
            Debug.Log("Sound Bank Loaded: " + bankID);
        } else {
            Debug.LogError("Sound Bank Loading Failed");
        } 
        
        EMEventDispatcher.instance.RegisterEventListener("SFX_VOLUME_CHANGED", OnSFXVolumeChanged);

        // Music starts muted to match mMusicEnabled being false; the first Update that allows
        // music raises it to 1.
        SetVariable("Volume_Music", 0);
        OnSFXVolumeChanged("SFX_VOLUME_CHANGED", null);
        
        // note: not precise. our purpose is to avoid adding echo to 2G phones/tablets.
        if (EMGenericPluginInterface.DeviceClass().StartsWith("iPhone3,") || EMGenericPluginInterface.DeviceClass().StartsWith("iPod3,")) {
            mLimitSFX = true;
        }
    }

    void OnDestroy() {
        EMEventDispatcher.instance.UnregisterEventListener("SFX_VOLUME_CHANGED", OnSFXVolumeChanged);
    }
    
    public void PostEvent(String eventName) {
        
        // Posting a "playMusic" event while that same event is current returns without reaching
        // the engine, so the track is not restarted. A "stopMusic" event clears the record so the
        // next play goes through.
        if (eventName.StartsWith("playMusic")) {
            if (mCurrentMusic != null && mCurrentMusic.Equals(eventName)) {
                return;
            }
            
            mCurrentMusic = eventName;
        }
        
        if (eventName.StartsWith("stopMusic")) {
            mCurrentMusic = null;
        }

        AkSoundEngine.PostEvent(eventName, this.gameObject);
    }
    
    public void SetVariable(String variableName, float value) {
        AkSoundEngine.SetRTPCValue(variableName, value);
    }
    
    public bool LimitSFX() {
        return mLimitSFX;
    }

    void OnSFXVolumeChanged(String eventName, System.Object data) {
        bool soundEnabled = EMGame.mainGame.GetComponent<GameData>().playerProgression.soundEnabled;

        if (soundEnabled) {
            SetVariable("Volume_SFX", 1);
        } else {
            SetVariable("Volume_SFX", 0);
        }
    }

    
    void Update() {
        bool shouldMusicBeEnabled = true;
        // Music is muted while the device is already playing its own music; otherwise it follows
        // the player's setting. The parameter is written only when that result changes.
        if (EMGenericPluginInterface.IsDeviceMusicPlaying()) {
            shouldMusicBeEnabled = false;
        } else {
            shouldMusicBeEnabled = EMGame.mainGame.GetComponent<GameData>().playerProgression.musicEnabled;
        }
        
        if (mMusicEnabled != shouldMusicBeEnabled) {
            mMusicEnabled = shouldMusicBeEnabled;
            
            if (shouldMusicBeEnabled) {
                SetVariable("Volume_Music", 1);
            } else {
                SetVariable("Volume_Music", 0);
            }
        }
    }
}
