/*
 * Logs a player in over HTTP, either by username and password or by a GPGS email and alias, then
 * follows the socket handshake into the online lobby. A 200 reply that carries a Set-Cookie header
 * saves the cookie and identity to PlayerPrefs, fills Online.localUserId and localUserAlias, and
 * calls Online.Connect. After that, Update polls Online.GetMessage each frame and answers the
 * server's Connected, CanJoinLobby and JoinedLobby commands in turn. The sequence ends by opening
 * the lobby and hiding this panel. loggingIn blocks a second sign-in while a request is out.
 */
using UnityEngine;
using System;
using System.Collections;
using HTTP;

public class AuthenticateViewController : MonoBehaviour
{
	private bool receivingMessages;
	
	public UIInput usernameField;
	public UIInput passwordField;
	public UIPanel panel;
	public UILabel statusLabel;

	public MainMenuViewController mainViewController;
	public RegisterViewController registerViewController;
	public LoginModeViewController loginModeViewController;
	public OverlayViewController overlayViewController;
	
	/// <summary>
	/// Set by RequestStarted and cleared only by RequestEnded, which runs only on failures. After a
	/// successful login it stays true, so later SignIn calls return at once.
	/// </summary>
	private bool loggingIn;

	/// <summary>
	/// Remembered by SendAuthWithGPGS so that the callback can save them to PlayerPrefs once the
	/// server accepts the login.
	/// </summary>
	private string authId;
	private string authAlias;

	void Start()
	{
		receivingMessages = true;
		NGUITools.SetActive (panel.gameObject, false);
	}

	void Update()
	{
		// Try to receive a message
		string message = Online.GetMessage ();
		if (receivingMessages && message != null) {
			HandleWebsocketOnTextMessageRecv (message);
		}
	}

	/// <summary>
	/// Hides the form while a request is in flight; RequestEnded shows it again so the user can
	/// retry.
	/// </summary>
	void RequestStarted()
	{
		loggingIn = true;
		NGUITools.SetActive (panel.gameObject, false);
	}

	void RequestEnded()
	{
		loggingIn = false;
		NGUITools.SetActive (panel.gameObject, true);
	}

	/// <summary>
	/// Each branch answers one server command: Connected sends CloseOtherSession, CanJoinLobby
	/// sends JoinLobby, and JoinedLobby opens the lobby and closes this view. Any other command is
	/// ignored.
	/// </summary>
	void HandleWebsocketOnTextMessageRecv(string message)
	{
		Debug.Log (">>>>>> " + message);
		Hashtable data = MiniJsonExtensions.hashtableFromJson (message);
		
		object command = data ["Command"];

		if (command.Equals ("Connected")) {
			statusLabel.text = "Joining Lobby";
			SendCloseOtherSession();
		}
		else if (command.Equals ("CanJoinLobby")) {
			SendJoinLobby ();
		}
		else if (command.Equals ("JoinedLobby")) {
			mainViewController.GoToOnlineLobby ();
			Close ();
		}		
	}

	void SendCloseOtherSession()
	{
		Hashtable data = new Hashtable();
		data.Add ("Command", "CloseOtherSession");
		Online.Send (data);
	}

	void SendJoinLobby()
	{
		Hashtable data = new Hashtable();
		data.Add ("Command", "JoinLobby");
		data.Add ("Alias", Online.localUserAlias);
		Online.Send (data);		
	}

	/// <summary>
	/// The checks run in order and stop at the first failure, so an empty username is reported
	/// before an overlong password. Both fields must hold between 1 and 30 characters.
	/// </summary>
	void SignIn ()
	{
		if(loggingIn) {
			return;
		}
		if(usernameField.text.Length == 0) {
			statusLabel.text = Localization.Localize("TypeUsername");
			return;
		}
		if(passwordField.text.Length == 0) {
			statusLabel.text = Localization.Localize("TypePassword");
			return;
		}
		if(usernameField.text.Length > 30) {
			statusLabel.text = Localization.Localize("UsernameLong");
			return;
		}
		if(passwordField.text.Length > 30) {
			statusLabel.text = Localization.Localize("PasswordLong");
			return;
		}
		SendAuthWithUsername (usernameField.text, passwordField.text);
	}

	void Register ()
	{
		registerViewController.Open();
		NGUITools.SetActive (panel.gameObject, false);
	}

	void Close ()
	{
		overlayViewController.Hide ();
		NGUITools.SetActive (panel.gameObject, false);
	}

	public void Open ()
	{
		NGUITools.SetActive (panel.gameObject, true);
		// Prefills from the values saved after the last successful username login. The password is
		// saved there as empty, so it normally comes back blank.
		usernameField.text = PlayerPrefs.GetString ("Username", string.Empty);
		passwordField.text = PlayerPrefs.GetString ("Password", string.Empty);
	}

	public void SendAuthWithUsername (string username, string password)
	{
		usernameField.text = username;
		passwordField.text = password;

		Debug.Log("auth request with username=" + username + " to=" + Online.GetURL("authenticate"));
		RequestStarted ();
		WWWForm form = new WWWForm ();
		form.AddField ("username", username);
		form.AddField ("password", password);
		Request request = new Request(Online.GetURL("authenticate"), form);
		request.Send(OnUsernameAuthenticationFinished);
	}

	/// <summary>
	/// Success needs both status 200 and a Set-Cookie header. If either is missing, the form is
	/// shown again with the invalid-credentials message.
	/// </summary>
	void OnUsernameAuthenticationFinished (Request request)
	{
		Response response = request.response;
		if (response.status != 200) {
			RequestEnded ();
			statusLabel.text = Localization.Localize ("InvalidUP");
			return;
		}

		string setCookie = response.headers.Get ("SET-COOKIE");
		
		// Set the cookie
		if (setCookie != null) {
			PlayerPrefs.SetString("Username", usernameField.text);
			PlayerPrefs.SetString("Password", string.Empty);
			PlayerPrefs.SetString("COOKIE", setCookie);
			PlayerPrefs.Save ();

			string responseText = response.Text;
			Hashtable data = MiniJsonExtensions.hashtableFromJson(responseText);
			// The body is either JSON or a bare number. When it does not parse as JSON, the whole
			// text is taken as the id and the typed username as the alias; for example, a body of
			// 42 gives id 42.
			if (data == null) {
				// Backward compatibility 
				Online.localUserId = long.Parse (responseText);
				Online.localUserAlias = usernameField.text;
			} else {
				// JSON numbers arrive as double, so the value is unboxed as double before it is
				// narrowed to long.
				Online.localUserId = (long)((double)data["userId"]);
				Online.localUserAlias = data["alias"] as string;
			}

			Debug.Log ("localUserId=" + Online.localUserId + " localUserAlias=" + Online.localUserAlias);

			Online.Connect ();
			statusLabel.text = Localization.Localize ("Authenticated");}
		else {
			RequestEnded ();
			statusLabel.text = Localization.Localize ("InvalidUP");
		}
	}

	public void SendAuthWithGPGS (string gpgsEmail, string alias)
	{
		Debug.Log ("auth request with gpgsEmail=" + gpgsEmail + " alias=" + alias);
		RequestStarted ();
		WWWForm form = new WWWForm ();
		form.AddField ("gpgsEmail", gpgsEmail);
		form.AddField ("alias", alias);
		Request request = new Request (Online.GetURL ("authenticateGPGS"), form);
		request.Send (OnGPGSAuthenticationFinished);
		authId = gpgsEmail;
		authAlias = alias;
	}

	/// <summary>
	/// Same flow as the username callback, except the body must be JSON with userId and alias,
	/// because there is no bare-number fallback.
	/// </summary>
	void OnGPGSAuthenticationFinished (Request request)
	{
		Response response = request.response;
		Debug.Log (response.message);

		if (response.status != 200) {
			statusLabel.text = Localization.Localize ("LoginUnknownError");
			RequestEnded ();
			return;
		}

		string setCookie = response.headers.Get ("SET-COOKIE");
		
		// Set the cookie
		if (setCookie != null) {
			PlayerPrefs.SetString("GPGSEmail", authId);
			PlayerPrefs.SetString("Alias", authAlias);
			PlayerPrefs.SetString("COOKIE", setCookie);
			PlayerPrefs.Save ();

			string responseText = response.Text;
			Hashtable data = MiniJsonExtensions.hashtableFromJson(responseText);
			Online.localUserId = (long)((double)data["userId"]);
			Online.localUserAlias = data["alias"] as string;
			
			Debug.Log ("localUserId=" + Online.localUserId + " localUserAlias=" + Online.localUserAlias);
			
			Online.Connect ();
			statusLabel.text = Localization.Localize ("Authenticated");}
		else {
			statusLabel.text = Localization.Localize ("LoginUnknownError");
			RequestEnded ();
		}
	}
}
