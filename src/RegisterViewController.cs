/*
 * Collects a username and an email, checks them locally, and posts them to the registerWithEmail
 * endpoint. OnRegistrationFinished turns the reply into an alert. A success returns to the
 * authentication view once the alert closes, a 400 reply is matched against known error texts, and
 * any other status gets a general error.
 */
using UnityEngine;
using System.Collections;

public class RegisterViewController : MonoBehaviour {
	public UIInput usernameField;
	public UIInput emailField;
	public UIPanel panel;
	public UILabel statusLabel;
	public AuthenticateViewController authenticateViewController;
	public OverlayViewController overlayViewController;
	
	private AlertViewController alertViewController;

	void Start () {
		NGUITools.SetActive(panel.gameObject, false);
		alertViewController = AlertViewController.Instance;
	}
	
	// Event handler for network request
	private void OnRegistrationFinished(HTTP.Request request) {
		HTTP.Response response = request.response;
		string res = response.Text;
		Hashtable resHashtable = MiniJsonExtensions.hashtableFromJson(res);
		
		Debug.Log(response.status);
		Debug.Log(response.Text);
		
		if (response.status == 200) {
			string msg = Localization.Localize("RegistrationSuccessTitle") + "\n" 
							+ Localization.Localize("RegistrationSuccessDescription");
			alertViewController.Show(msg, new AlertViewController.AlertClosed(Back));
		} else if (response.status == 400) {

			// The whole 400 body is compared exactly with each known code; any other body falls
			// back to the general registration error.
			if (res.Equals("UsernameInUse")) {
				alertViewController.Show(Localization.Localize("UsernameInUse"), null);
			} else if (res.Equals("EmailInUse")) {
				alertViewController.Show(Localization.Localize("EmailInUse"), null);
			} else if (res.Equals("ErrorSendingEmail")) {
				alertViewController.Show(Localization.Localize("ErrorSendingEmail"), null);
			} else {
				alertViewController.Show(Localization.Localize("ErrorRegistering"), null);
			}
		} else {
			alertViewController.Show(Localization.Localize("ErrorRegistering"), null);
		}
	}
	
	private void Register() {
		// Checks run in order and stop at the first failure: empty username, empty email, username
		// over 30 characters, then email over 255; only then is the request sent.
		if (usernameField.text.Length == 0) {
			statusLabel.text = Localization.Localize("TypeUsername");
			return;
		}
		if (emailField.text.Length == 0) {
			statusLabel.text = Localization.Localize("TypeEmail");
			return;
		}
		if (usernameField.text.Length > 30) {
			statusLabel.text = Localization.Localize("UsernameLong");
			return;
		}
		if (emailField.text.Length > 255) {
			statusLabel.text = Localization.Localize("EmailLong");
			return;
		}
		
		WWWForm form = new WWWForm();
		form.AddField("username", usernameField.text);
		form.AddField("email", emailField.text);
		
		HTTP.Request request = new HTTP.Request(
			Online.GetURL("registerWithEmail"), form);
		request.Send(OnRegistrationFinished);
	}
	
	/// <summary>
	/// Serves as the success alert's close callback, hiding this panel before opening the
	/// authentication view.
	/// </summary>
	private void Back() {
		NGUITools.SetActive(panel.gameObject, false);
		authenticateViewController.Open();
	}
	
	public void Open() {
		NGUITools.SetActive(panel.gameObject, true);
	}
}
