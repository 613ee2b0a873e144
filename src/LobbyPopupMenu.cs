/*
 * Drives the lobby popup's buttons: each handler posts the accept sound, then opens a named menu,
 * steps back on the menu stack, or, for Back, acts on backAction. Setting backAction relabels the
 * back button at once, and Start labels it again, so the text matches whenever the value was set.
 */
using UnityEngine;

public class LobbyPopupMenu : MonoBehaviour
{
	public UILabel backButtonLabel;

  public enum LobbyPopupMenuBackAction
  {
    TitleScreen = 1,
    CloseLevelSelect = 2,
  }
  
  /// <summary>
  /// Defaults to TitleScreen, so the back button returns to the title menu unless a caller sets
  /// backAction.
  /// </summary>
  private LobbyPopupMenuBackAction mBackAction = LobbyPopupMenuBackAction.TitleScreen;
  public LobbyPopupMenuBackAction backAction
  {
    get { return mBackAction; }
    set 
    { 
      mBackAction = value;
      SetBackButtonText();
    }
  }

  private void SetBackButtonText()
  {
    if ( mBackAction == LobbyPopupMenuBackAction.CloseLevelSelect )
    {
      backButtonLabel.text = EMStringHelper.LocalizeWithFormat("[TO_CHAPTERS]");
    }
    else
    {
      backButtonLabel.text = EMStringHelper.LocalizeWithFormat("[TO_TITLE]");
    }
  }

	// Use this for initialization
	void Start ()
	{
		SetBackButtonText();
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

  public void OnAchievementsPressed()
  {
    SoundManager.mainSoundManager.PostEvent("playAccept");
    
    EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("AchievementsMenu", 0f);
  }
  
  public void OnBackPressed()
  {
    SoundManager.mainSoundManager.PostEvent("playAccept");
    
    if ( backAction == LobbyPopupMenuBackAction.TitleScreen )
    {
      EMGame.mainGame.GetComponent<EMSceneTransitioner>().Transition("TitleMenu");
    }
    else if ( backAction == LobbyPopupMenuBackAction.CloseLevelSelect )
    {
      // The level select menu is looked up by its object name and destroyed before the menu stack
      // goes back one step.
      GameObject levelSelectMenu = GameObject.Find("LevelSelectMenu");
      
      Destroy(levelSelectMenu);
      
      EMGame.mainGame.GetComponent<EMMenuStack>().GoBack();
    }
  }

  public void OnCreditsPressed()
  {
    SoundManager.mainSoundManager.PostEvent("playAccept");
    EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("CreditsMenu", 0f);
  }
  
  public void OnOptionsPressed()
  {
    SoundManager.mainSoundManager.PostEvent("playAccept");
    
    EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("OptionsMenu", 0f);
  }
  
  public void OnResumePressed()
  {
    SoundManager.mainSoundManager.PostEvent("playAccept");
    
    EMGame.mainGame.GetComponent<EMMenuStack>().GoBack();
  }
}
