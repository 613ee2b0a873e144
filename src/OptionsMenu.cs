using UnityEngine;

/// <summary>
/// A Lobby popup menu for adjusting game options and providing general feedback.
/// </summary>
public class OptionsMenu : MonoBehaviour
{
  // Reference to the glow bar sprites so that
  // they can be shown and hidden.
  public GameObject musicOnButton;
  public GameObject musicOffButton;
  public GameObject sfxOnButton;
  public GameObject sfxOffButton;
  public GameObject notificationsOnButton;
  public GameObject notificationsOffButton;
  
  /// <summary>
  /// Cached in Start; the toggle handlers read and write this object directly, so they rely on
  /// Start having run first.
  /// </summary>
  private PlayerProgression mPlayerProgression;
  
  void Start()
  {
    mPlayerProgression = EMGame.mainGame.GetComponent<GameData>().playerProgression;

    // Configure initial button states based on player save
    musicOnButton.SetActive(mPlayerProgression.musicEnabled);
    // Each on/off pair is kept mutually exclusive, so exactly one sprite per option shows.
    musicOffButton.SetActive(!mPlayerProgression.musicEnabled);
    
    sfxOnButton.SetActive(mPlayerProgression.soundEnabled);
    sfxOffButton.SetActive(!mPlayerProgression.soundEnabled);
    
    notificationsOnButton.SetActive(mPlayerProgression.notificationsEnabled);
    notificationsOffButton.SetActive(!mPlayerProgression.notificationsEnabled);
  }
  
  /// <summary>
  /// Handles the back button being pressed
  /// </summary>
  void OnBackPressed()
  {
    EMGame.mainGame.GetComponent<EMMenuStack>().GoBack();
  }

  /// <summary>
  /// Handles the close button being pressed
  /// </summary>
  void OnClosePressed()
  {
    EMGame.mainGame.GetComponent<EMMenuStack>().CloseAllMenus();
  }
  
  /// <summary>
  /// Handles attempts to launch the email backup
  /// </summary>
  public void OnBackupPressed()
  {
    // Returns silently with no accept sound when the network check fails; the check itself shows
    // any error.
    if ( !EMGame.mainGame.CheckCanAccessNetworkAndShowErrorIfNecessary() )
      return;
    
    SoundManager.mainSoundManager.PostEvent("playAccept");
    
    EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("EmailBackupMenu",0f);
  }
  
  /// <summary>
  /// Opens the robot customization menu
  /// </summary>
  public void OnCustomizePressed()
  {
    SoundManager.mainSoundManager.PostEvent("playAccept");

    // Unlike the other menus, this one is shown with 130 as the second argument rather than 0.
    EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("CustomizeRobotsMenu",130f);
  }
  
  /// <summary>
  /// Processes music toggling
  /// </summary>
  public void OnMusicToggled()
  {
    SoundManager.mainSoundManager.PostEvent("playSelect");
    
    // Music and sound toggles change the progression in memory only; unlike notifications, they do
    // not call Save here.
    mPlayerProgression.musicEnabled = !(mPlayerProgression.musicEnabled);
    
    // Configure the button states based on the new option values.
    musicOnButton.SetActive(mPlayerProgression.musicEnabled);
    musicOffButton.SetActive(!mPlayerProgression.musicEnabled);
  }
  
  /// <summary>
  /// Processes sound toggling.
  /// </summary>
  public void OnSFXToggled()
  {
    mPlayerProgression.soundEnabled = !(mPlayerProgression.soundEnabled);
    
    // Configure the button states based on the new option values.
    sfxOnButton.SetActive(mPlayerProgression.soundEnabled);
    sfxOffButton.SetActive(!mPlayerProgression.soundEnabled);
	 
    // The select sound is posted after toggling, so it is only heard
    // when sound has just been turned on.
    SoundManager.mainSoundManager.PostEvent("playSelect");
  }
  
  /// <summary>
  /// Processes notification setting changes
  /// </summary>
  public void OnNotificationsToggled()
  {
    // The select sound here comes before the toggle, unlike the sound effects toggle.
    SoundManager.mainSoundManager.PostEvent("playSelect");
    
    mPlayerProgression.notificationsEnabled = !(mPlayerProgression.notificationsEnabled);    
    
    notificationsOnButton.SetActive(mPlayerProgression.notificationsEnabled);
    notificationsOffButton.SetActive(!mPlayerProgression.notificationsEnabled);
    
    // Since this is a user setting that they are toggling manually, attempt to
    // force a re-schedule of the snapshot upload:
    EMNetworkService.instance.ForceScheduling<EMSnapshotUploadScheduler>(null);
    
    // Saved straight away so the new notification setting persists.
    EMGame.mainGame.GetComponent<SaveManager>().Save();
  }
  
  /// <summary>
  /// Opens the feedback dialog
  /// </summary>
  public void OnFeedbackPressed()
  {
    SoundManager.mainSoundManager.PostEvent("playSelect");
    
    EMDialogQueue.mainQueue.ShowDialog(EMGame.mainGame.GetComponent<EMDialogCreator>().CreateDialog("FeedbackDialog"));
  }
  
  public void OnRestorePurchasesPressed()
  {
    if ( !EMGame.mainGame.CheckCanAccessNetworkAndShowErrorIfNecessary() )
      return;

    SoundManager.mainSoundManager.PostEvent("playSelect");
    
    EMIAPInterface.mainIAPInterface.RestoreTransactions();
    
    // The alert is shown after the restore request is made; it does not wait for the result.
    EMGame.mainGame.ShowAlert("[RESTORING_PURCHASES]");
  }
}
