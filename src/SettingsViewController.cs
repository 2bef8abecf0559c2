/*
 * Shows the settings panel and keeps its controls in step with values stored in PlayerPrefs.
 * UpdateUI reads the stored dice, army graphics and music values into the controls, and the change
 * handlers write them back. Close saves the prefs, slides the panel out and removes it from the
 * focus stack. Show and ShowWithAccount differ only in whether the logout controls appear.
 */
using UnityEngine;

public class SettingsViewController : MonoBehaviour, IFocusable {
	
	public static string DICE_DECK_OPTION = "DiceDeckOption";
	public static string ANIMATED_DICE_OPTION = "AnimatedDiceOption";
	public static string MUSIC_OPTION = "MusicOption";
	public static string ARMY_GRAPHICS_OPTION = "AnimatedGraphicsOption";

	private AlertViewController alertViewController;

	// reference to tween component
	public TweenPosition tweenPosition;
	
	public UISegmentedButton diceDeckSegmentedButton;
	// Music Slider
	public UISlider musicSlider;
	public UICheckbox animatedGraphicsCheckbox;
	public UIImageButton logoutButton;
	public UISprite logoutFrame;
	public UILabel logoutLabel;
	
	private bool showAccountButton;
	
	/// <summary>
	/// Awake runs UpdateUI while showAccountButton is still false, so the logout controls start
	/// hidden.
	/// </summary>
	void Awake() {
		alertViewController = AlertViewController.Instance;
		UpdateUI();
	}
	
	void OnDestroy() {
		FocusController.Instance.Remove(this);
	}
	
	/// <summary>
	/// Three dice segments are stored in two keys: DICE_DECK_OPTION 0 gives segment 0; otherwise
	/// ANIMATED_DICE_OPTION 1 gives 2 and any other value gives 1. With nothing stored both keys
	/// default to 1, so segment 2 is shown.
	/// </summary>
	private void UpdateUI() {
		// 0 = No Dice
		if (PlayerPrefs.GetInt(DICE_DECK_OPTION, 1) == 1) {
			// 1 = Dice, 2 = Animated Dice
			if (PlayerPrefs.GetInt(ANIMATED_DICE_OPTION, 1) == 1) {
				diceDeckSegmentedButton.SelectedSegmentIdx = 2;
			} else {
				diceDeckSegmentedButton.SelectedSegmentIdx = 1;
			}
		} else {
			diceDeckSegmentedButton.SelectedSegmentIdx = 0;
		}
		
		animatedGraphicsCheckbox.isChecked = 
			PlayerPrefs.GetInt(ARMY_GRAPHICS_OPTION, 1) == 1 ? true : false;
		
		musicSlider.sliderValue = PlayerPrefs.GetFloat(MUSIC_OPTION, 1);
		animatedGraphicsCheckbox.startsChecked = animatedGraphicsCheckbox.isChecked;
		
		NGUITools.SetActive(logoutButton.gameObject, showAccountButton);
		// The logout button appears only after ShowWithAccount, and is enabled only while either
		// the username and password pair or the GPGSEmail and alias pair is stored.
		logoutButton.isEnabled = IsConnected();
		NGUITools.SetActive(logoutFrame.gameObject, showAccountButton);
		NGUITools.SetActive(logoutLabel.gameObject, showAccountButton);
	}
	
	public void OnMusicSliderChange(float val) {
		PlayerPrefs.SetFloat(MUSIC_OPTION, val);
		NGUITools.soundVolume = val;
		MusicManager.UpdateMusicVolume(val);
	}
	
	public void OnArmyGraphicsActivate(bool activate) {
		PlayerPrefs.SetInt(ARMY_GRAPHICS_OPTION, activate ? 1 : 0);
	}
	
	public void OnDiceDeckValueChanged() {
		// No Dice Selected
		if (diceDeckSegmentedButton.SelectedSegmentIdx == 0) {
			PlayerPrefs.SetInt(DICE_DECK_OPTION, 0);
		}
		// Dice
		else if (diceDeckSegmentedButton.SelectedSegmentIdx == 1) {
			PlayerPrefs.SetInt(DICE_DECK_OPTION, 1);
			PlayerPrefs.SetInt(ANIMATED_DICE_OPTION, 0);
		}
		// Animated Dice
		else if (diceDeckSegmentedButton.SelectedSegmentIdx == 2) {
			PlayerPrefs.SetInt(DICE_DECK_OPTION, 1);
			PlayerPrefs.SetInt(ANIMATED_DICE_OPTION, 1);
		}
	}
	
	public void Show() {
		// The flag must be set before UpdateUI, which reads it to show or hide the logout
		// controls.
		showAccountButton = false;
		tweenPosition.GetComponent<Collider>().enabled = true;
		tweenPosition.Play(true);
		FocusController.Instance.Push(this);
		UpdateUI();
	}
	
	public void ShowWithAccount() {
		showAccountButton = true;
		tweenPosition.GetComponent<Collider>().enabled = true;
		tweenPosition.Play(true);
		FocusController.Instance.Push(this);
		UpdateUI();
	}
	
	public void Close() {
		tweenPosition.GetComponent<Collider>().enabled = false;
		PlayerPrefs.Save();
		tweenPosition.Play(false);
		FocusController.Instance.Remove(this);
	}
	
	private void Logout() {
		// Deletes only the key pairs that are complete, then disables the logout button until
		// UpdateUI runs again.
		if (ConnectedWithGPGS()) {
			Debug.Log("disconnected game services");
			PlayerPrefs.DeleteKey("GPGSEmail");
			PlayerPrefs.DeleteKey("Alias");
		}
		if (ConnectedWithUsername()) {
			Debug.Log("disconnected username");
			PlayerPrefs.DeleteKey("Username");
			PlayerPrefs.DeleteKey("Password");
		}
		logoutButton.isEnabled = false;
		alertViewController.Show(Localization.Localize("LoginDisconnectDesc"), null);
	}
	
	private bool ConnectedWithUsername() {
		return PlayerPrefs.HasKey("Username") && PlayerPrefs.HasKey("Password");
	}
	
	private bool ConnectedWithGPGS() {
		return PlayerPrefs.HasKey("GPGSEmail") && PlayerPrefs.HasKey("Alias");
	}
	
	private bool IsConnected() {
		if (ConnectedWithUsername()) {
			return true;
		}
		if (ConnectedWithGPGS()) {
			return true;
		}
		return false;
	}
}
