using UnityEngine;

/// <summary>
/// The Lobby on its "UI Root": a row of pages, chapters 1 to 4 ("Level_N", each with a "Label" and
/// a "Locked" child) and the credits page, and the menu button. Entering an unlocked chapter opens
/// its level select; pressing a locked one starts the purchase of its chapter product.
/// </summary>
public class LobbyMenu : MonoBehaviour
{
	public GameObject levelSelectMenu;
	public Transform chapters;
	public GameObject menuButton;
	public float pageWidth = 1136f;

	private GameObject mLevelSelectMenu;

	void Start()
	{
		EMEventDispatcher.instance.RegisterEventListener("CHAPTERS_UNLOCKED", OnChaptersUnlocked);
		OnChaptersUnlocked("CHAPTERS_UNLOCKED", null);
		// A player new to the game is taken through the tutorial from here.
		EMGame.mainGame.GetComponent<CinematicManager>().PlayTutorialIfNecessary();
	}

	void OnDestroy()
	{
		EMEventDispatcher.instance.UnregisterEventListener("CHAPTERS_UNLOCKED", OnChaptersUnlocked);
	}

	// The cinematics lock the lobby's menu button, and the level select's while it is open.
	void Update()
	{
		CinematicManager cinematicManager = EMGame.mainGame.GetComponent<CinematicManager>();
		menuButton.SetActive(!cinematicManager.IsCinematicControlVariableSet("LOBBY_DISABLE_HUD"));
		if (mLevelSelectMenu != null) {
			mLevelSelectMenu.transform.FindChild("MenuButton").gameObject.SetActive(!cinematicManager.IsCinematicControlVariableSet("LOBBY_DISABLE_LEVEL_SELECT"));
		}
	}

	void OnChaptersUnlocked(string eventName, object data)
	{
		PlayerProgression playerProgression = EMGame.mainGame.GetComponent<GameData>().playerProgression;
		for (int chapter = 1; chapter <= 4; chapter++) {
			Transform page = chapters.FindChild("Level_" + chapter);
			page.FindChild("Label").GetComponent<UILabel>().text = EMStringHelper.LocalizeWithFormat("[CHAPTER_N]", chapter);
			page.FindChild("Locked").gameObject.SetActive(!playerProgression.IsChapterUnlocked(chapter));
		}
	}

	/// <summary>
	/// Brings page N into view and enters it; chapter 5 is the credits page, which is never
	/// unlocked and has no level select.
	/// </summary>
	public void ScrollToChapter(int chapter)
	{
		chapters.localPosition = new Vector3(-(chapter - 1) * pageWidth, 0f, 0f);
		EnterChapter(chapter);
	}

	// A locked chapter goes through the hint shop's purchase checks.
	void OnChapterPressed(GameObject page)
	{
		int chapter = int.Parse(page.name.Replace("Level_", ""));
		if (EMGame.mainGame.GetComponent<GameData>().playerProgression.IsChapterUnlocked(chapter)) {
			EnterChapter(chapter);
		} else if (EMGame.mainGame.CheckCanAccessNetworkAndShowErrorIfNecessary()) {
			if (EMNetworkService.instance.IsIAPPurchaseInProgress()) {
				EMGame.mainGame.ShowError("[IAP_PURCHASE_IN_PROGRESS]");
				return;
			}
			EMIAPProduct product = new EMIAPProduct();
			product.productIdentifier = "com.melrarex.rnlt.persists.chap" + chapter;
			EMIAPInterface.mainIAPInterface.Purchase(product);
		}
	}

	// A locked chapter is not entered.
	void EnterChapter(int chapter)
	{
		if (!EMGame.mainGame.GetComponent<GameData>().playerProgression.IsChapterUnlocked(chapter)) {
			return;
		}
		SoundManager.mainSoundManager.PostEvent("playSelect");
		mLevelSelectMenu = NGUITools.AddChild(gameObject, levelSelectMenu);
		mLevelSelectMenu.GetComponent<LevelSelectMenu>().chapter = chapter;
	}

	void OnMenuButtonPressed()
	{
		SoundManager.mainSoundManager.PostEvent("playSelect");
		EMGame.mainGame.GetComponent<EMMenuStack>().ShowMenu("LobbyPopupMenu");
	}
}
