/*
 * Runs once at startup. It picks a UI atlas sized for the screen and a localization table for the
 * device language, sets up the Twitter interface, and starts the transition to the title menu. The
 * atlas and text swaps come first so the title menu is built with them.
 */
using UnityEngine;

public class FrontLoader : MonoBehaviour {
    public UIAtlas referenceAtlas;

    void Awake() {
        SwapUIAssetsForResolution();
        SwapLocalizationForDeviceLanguage();
        EMGame.mainGame.GetComponent<EMTwitterInterface>().Setup ("YOUR_TWITTER_CONSUMER_KEY", "YOUR_TWITTER_CONSUMER_SECRET");
        
        EMSceneTransitioner sceneTransitioner = EMGame.mainGame.GetComponent<EMSceneTransitioner>();
        sceneTransitioner.Transition("TitleMenu");
        
        UIButtonScale.globalPressedSizeOverride = 1.2f;
    }

    void SwapUIAssetsForResolution() {
        Debug.Log ("" + Screen.width + "," + Screen.height);

        // ipad has an awkward resolution that uses the 2x atlases.
        string scale = "1x";
        // The larger side decides the scale: 480x320 keeps 1x, while 1024x768 exceeds 480 and
        // loads Atlases/2x/UIAtlas2x.
        float scaleDeterminer = Mathf.Max((float)Screen.width, (float)Screen.height);
        if (scaleDeterminer > 480) {
            scale = "2x";
        } else {
            scale = "1x";
        }
         
        GameObject atlasObject = (GameObject) Resources.Load("Atlases/" + scale + "/UIAtlas" + scale);
        UIAtlas atlas = atlasObject.GetComponent<UIAtlas>();
        // Widgets that use the reference atlas draw from the loaded atlas through this
        // replacement.
        referenceAtlas.replacement = atlas;
    }

    void SwapLocalizationForDeviceLanguage() {
        // For the listed languages, the asset name is the enum name, so French loads the TextAsset
        // named French; every other language falls back to English.
        switch (Application.systemLanguage) {
            case SystemLanguage.Chinese:
            case SystemLanguage.Dutch:
            case SystemLanguage.French:
            case SystemLanguage.German:
            case SystemLanguage.Italian:
            case SystemLanguage.Japanese:
            case SystemLanguage.Spanish:
                // the Resources folder must be accessed at runtime to get our textual assets.
                Localization.Load ((TextAsset) Resources.Load(Application.systemLanguage.ToString(), typeof(TextAsset)));
                break;
            default:
                Localization.Load ((TextAsset) Resources.Load("English", typeof(TextAsset)));
                break;
        }
    }
}
