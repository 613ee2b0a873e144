/*
 * Drives the naming screen for one robot, picked by robotNum. Setup loads the stored name and
 * pronoun and highlights the matching button. Each frame, Update reveals the pronoun buttons once
 * a name has been typed and the field has lost focus, and shows the OK button only when both a
 * name and a pronoun are chosen. Pronoun buttons call OnPronounButtonPressed, which turns the
 * digit in the button's name into a pronoun and moves the highlight. OnOKPressed writes the choice
 * back to the progression, saves, uploads, closes all menus and logs analytics events.
 */
using UnityEngine;
using System.Collections.Generic;

public class SingleRobotCustomizationMenu : MonoBehaviour {
	public GameObject okButton;
	public UILabel nameLabel;
	public GameObject tapToChangeLabel; // Which will change depending on device...
	
	/// <summary>
	/// 1 selects robot 1's name, pronoun and portrait; every other value selects robot 2's. It must
	/// be set before Setup runs to take effect.
	/// </summary>
	[HideInInspector]
	public int robotNum = 1;
	
	private PlayerProgression.RobotPronoun mSelectedPronoun;
	private bool mPronounsVisible;
	/// <summary>
	/// Guards the non-English layout change so buttons 1 and 2 are shifted at most once, even if
	/// Setup is called again.
	/// </summary>
	private bool mPronounsAdjusted;
	
	// Use this for initialization
	void Start() {
		Setup();
	}
	
	public void Setup() {
		PlayerProgression playerProgression = EMGame.mainGame.GetComponent<GameData>().playerProgression;
		
		mSelectedPronoun = robotNum == 1 ? playerProgression.robot1Pronoun : playerProgression.robot2Pronoun;
		// The stored pronoun is cast to an int and used as the button number, so a value outside 1
		// to 6 leaves every highlight off.
		SelectPronounVisually((int)mSelectedPronoun);
		
		if(robotNum == 1) {
				transform.FindChild("Robot").GetComponent<UISprite>().spriteName = "UI_CharacterPortrait_A";
				nameLabel.text = playerProgression.robot1Name ?? string.Empty;
		} else {
			transform.FindChild("Robot").GetComponent<UISprite>().spriteName = "UI_CharacterPortrait_B";
			nameLabel.text = playerProgression.robot2Name ?? string.Empty;
		}
		
		UIInput nameBg = transform.FindChild("NameBackground").GetComponent<UIInput>();
		// The name field gets focus only when no name is stored yet, and never on Windows Phone 8.
		nameBg.isSelected = (nameLabel.text == null || nameLabel.text.Length == 0) && Application.platform != RuntimePlatform.WP8Player;
		
		DisableGenderNeutralPronounsForNonEnglishDevice();
	}
	
	private void DisableGenderNeutralPronounsForNonEnglishDevice() {
		if(mPronounsAdjusted) {
			return;
		}
		
		mPronounsAdjusted = true;
		
		bool isEnglishDevice = Localization.language.Equals("English");
		
		if(!isEnglishDevice) {
			Transform pronounSelection = transform.FindChild("PronounSelection");
			// On non-English devices buttons 3 to 6 are hidden, leaving only buttons 1 and 2.
			for(int i = 3; i <= 6; i++) {
				Transform pronoun = pronounSelection.FindChild("Pronoun" + i);
				pronoun.gameObject.SetActive(false);
			}
			
			// Move buttons 1 and 2 out to the middle
			float halfWidth = pronounSelection.FindChild("Pronoun2").transform.position.x - pronounSelection.FindChild("Pronoun1").transform.position.x;
			// Button 4 is measured from button 1 for the vertical gap; it has just been
			// deactivated, but its transform still reports a position. Halving both gaps and
			// translating buttons 1 and 2 by them shifts the pair by half a column and half a row.
			float halfHeight = pronounSelection.FindChild("Pronoun4").transform.position.y - pronounSelection.FindChild("Pronoun1").transform.position.y;
			
			halfWidth /= 2.0f;
			halfHeight /= 2.0f;
			
			pronounSelection.FindChild("Pronoun1").transform.Translate(halfWidth, halfHeight, 0);
			pronounSelection.FindChild("Pronoun2").transform.Translate(halfWidth, halfHeight, 0);
		}
	}
	
	void OnOKPressed() {
		PlayerProgression playerProgression = EMGame.mainGame.GetComponent<GameData>().playerProgression;
		
		if(robotNum == 1) {
			playerProgression.robot1Name = nameLabel.text;
			playerProgression.robot1Pronoun = mSelectedPronoun;
		} else {
			playerProgression.robot2Name = nameLabel.text;
			playerProgression.robot2Pronoun = mSelectedPronoun;
		}
		
		EMNetworkService.instance.ForceScheduling<EMSnapshotUploadScheduler>(null);
		EMGame.mainGame.GetComponent<SaveManager>().Save();
		EMGame.mainGame.GetComponent<EMMenuStack>().CloseAllMenus();
		
		// Robot 1 logs an onboarding event plus a single-pronoun event. Robot 2 also logs both
		// robots' pronouns joined together.
		if(robotNum == 1) {
			EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("onboard_robot_1_ok");
			Dictionary<string, string> pronounSelectEvent = new Dictionary<string, string>();
			pronounSelectEvent["pronoun"] = mSelectedPronoun.ToString();
			pronounSelectEvent["robot_num"] = "1";
			EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("ui_pronoun_assigned_single", pronounSelectEvent);
		} else {
			Dictionary<string, string> robot2SelectEvent = new Dictionary<string, string>();
			// The two enum names are concatenated with no separator; for example, She for robot 1
			// and He for robot 2 give "SheHe".
			robot2SelectEvent["pronouns"] = playerProgression.robot1Pronoun.ToString() + playerProgression.robot2Pronoun.ToString();
			EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("onboard_robot_2_ok", robot2SelectEvent);
			
			Dictionary<string, string> pronounSelectEvent = new Dictionary<string, string>();
			pronounSelectEvent["pronoun"] = mSelectedPronoun.ToString();
			pronounSelectEvent["robot_num"] = "2";
			EMGame.mainGame.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("ui_pronoun_assigned_single", pronounSelectEvent);
		}
	}
	
	private bool NameEntered() {
		return nameLabel.text.Length > 0;
	}
	
	private void SelectPronounVisually(int buttonNum) {
		for(int i = 0; i < 6; i++) {
			Transform pronounContainer = transform.FindChild("PronounSelection").FindChild("Pronoun" + (i+1));
			
			for(int j = 0; j < pronounContainer.childCount; j++) {
				Transform child = pronounContainer.GetChild(j);
				if(child.name.Equals("Highlight")) {
					bool childVisible = (i+1) == buttonNum;
					child.gameObject.SetActive(childVisible);
				}
			}
		}		
	}
	
	private bool PronounSelected() {
		return mSelectedPronoun != PlayerProgression.RobotPronoun.None;
	}
	
	// Update is called every frame
	void Update() {	
		// OK is shown and pulses only when the name label is non-empty and the pronoun is not
		// None.
		okButton.GetComponent<Pulse>().enabled = NameEntered() && PronounSelected();
		
		bool showOkButton = NameEntered() && PronounSelected();
		okButton.SetActive(showOkButton);
		
		UIInput nameBg = transform.FindChild("NameBackground").GetComponent<UIInput>();
		// mPronounsVisible is only ever set to true here. Once a name has been typed and the field
		// loses focus, the pronoun buttons stay visible even if the name is later cleared.
		if(!nameBg.isSelected && nameLabel.text.Length > 0) {
			mPronounsVisible = true;
		}
		
		transform.FindChild("PronounSelection").gameObject.SetActive(mPronounsVisible);
		
		// On Windows Phone 8 the tap-to-change label is left in whatever state it already has.
		if(Application.platform != RuntimePlatform.WP8Player) {
			tapToChangeLabel.SetActive(mPronounsVisible);
		}
	}
	
	public void OnPronounButtonPressed(GameObject button)
	{
		string buttonName = button.name;
		// Buttons must be named Pronoun1 to Pronoun6. A name without a parsable number makes
		// int.Parse throw. A number outside 1 to 6 keeps the previous pronoun but still redraws
		// the highlights.
		int buttonNum = int.Parse(buttonName.Replace("Pronoun", string.Empty));
		
		if(buttonNum == 1) {
			mSelectedPronoun = PlayerProgression.RobotPronoun.She;
		} else if(buttonNum == 2) {
			mSelectedPronoun = PlayerProgression.RobotPronoun.He;
		} else if(buttonNum == 3) {
			mSelectedPronoun = PlayerProgression.RobotPronoun.They;
		} else if(buttonNum == 4) {
			mSelectedPronoun = PlayerProgression.RobotPronoun.Xie;
		} else if(buttonNum == 5) {
			mSelectedPronoun = PlayerProgression.RobotPronoun.Ey;
		} else if(buttonNum == 6) {
			mSelectedPronoun = PlayerProgression.RobotPronoun.Xe;
		}
		
		SelectPronounVisually(buttonNum);
	}
}
