/*
 * Runs the title screen. Start subscribes to the Twitter follow results, hides the Twitter button
 * where it is not offered, and starts the title music; OnDestroy removes those same subscriptions.
 * Each button handler plays a select sound, then opens the Facebook page, starts a Twitter follow,
 * enters the lobby or opens the transfer menu.
 */
using UnityEngine;

public class TitleMenu : MonoBehaviour 
{
	// Use this for initialization
	void Start() 
	{
		EMTwitterInterface twitter = EMGame.mainGame.GetComponent<EMTwitterInterface>();
		twitter.followSucceeded += this.OnTwitterFollowSucceeded;
		twitter.followFailed += this.OnTwitterFollowFailed;
		
		// On iPhone the Twitter button stays only when the OS reports version 6.0 or higher. On
		// Windows Phone 8 it is always hidden, and on other platforms it is left as placed in the
		// scene.
		if(Application.platform == RuntimePlatform.IPhonePlayer) {
			bool showTwitter = EMGenericPluginInterface.IsOSVersionHighEnough("6.0");
			GameObject.Find("ButtonTwitter").SetActive(showTwitter);
		} else if(Application.platform == RuntimePlatform.WP8Player) {
			GameObject.Find("ButtonTwitter").SetActive(false);
		}
		
		SoundManager.mainSoundManager.PostEvent("playMusicTitle");
	}
	
	void OnDestroy() {
		EMTwitterInterface twitter = EMGame.mainGame.GetComponent<EMTwitterInterface>();
		// Removes the handlers added in Start, so the shared component on the main game object
		// keeps no delegates pointing at this destroyed menu.
		twitter.followSucceeded -= this.OnTwitterFollowSucceeded;
		twitter.followFailed -= this.OnTwitterFollowFailed;
	}
	
	// Update is called once per frame
	void Update() 
	{
		
	}
	
	void OnFacebookPressed()
	{
		SoundManager.mainSoundManager.PostEvent("playSelect");
		EMGenericPluginInterface.OpenURLWithAppIfPossibleOtherwiseOpenBackupInBrowser("fb://profile/FACEBOOK_PAGE_ID", "https://www.facebook.com/example-game-page");
	}
	
	void OnTwitterPressed()
	{
		SoundManager.mainSoundManager.PostEvent("playSelect");
		EMGame.mainGame.GetComponent<EMTwitterInterface>().Follow("MelraRex");
	}
	
	void OnPlayPressed()
	{
		// The onboarding play event is logged only while HasOutroBeenViewedForLevel(1, 3) is still
		// false.
		if(!EMGame.mainGame.GetComponent<GameData>().playerProgression.HasOutroBeenViewedForLevel(1, 3)) {
			EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("onboard_play");
		}
		
		SoundManager.mainSoundManager.PostEvent("playSelect");
		EMGame.mainGame.RegisterForRemoteNotifications();
		EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition("Lobby");
	}
	
	void OnTwitterFollowFailed()
	{
		SoundManager.mainSoundManager.PostEvent("playSelect");
		EMGame.mainGame.ShowError("[FOLLOW_FAILED]");
	}
	
	void OnTwitterFollowSucceeded()
	{
		SoundManager.mainSoundManager.PostEvent("playSelect");
		EMGame.mainGame.ShowAlert("[FOLLOW_SUCCEEDED]");
	}
	
	void OnTransferPressed()
	{
		SoundManager.mainSoundManager.PostEvent("playSelect");
		EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition("TransferMenu");
	}
}
