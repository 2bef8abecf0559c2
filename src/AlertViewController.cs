/*
 * Shows and hides two modal popups: a standard panel with a message and optional OK and home
 * buttons, and a second panel whose message and button caption are both set by the caller. Each
 * show method stores one callback and records which panel is up in activePopup. Close and Hide
 * read that field to decide which panel to deactivate, and only Close then runs the callback. Only
 * the most recent show call is tracked, so each show replaces the previous callback and panel
 * type.
 */
using UnityEngine;

public class AlertViewController : MonoBehaviour
{
	public delegate void AlertClosed();
	private AlertClosed alertClosed;

	private enum PopupType { NONE, NORMAL, METAL }
	private PopupType activePopup;

	public UIPanel alertPanel;
	public UILabel label;
	public UIImageButton okButton;
	public UIImageButton homeButton;

	public UIPanel metalPanel;
	public UILabel metalLabel;
	public UILabel metalButtonLabel;

	/// <summary>
	/// Searches the scene on every access instead of caching the result, so each use costs a
	/// lookup.
	/// </summary>
	public static AlertViewController Instance {
		get {
			return GameObject.FindObjectOfType(typeof(AlertViewController)) as AlertViewController;
		}
	}

	public void Show(string message, AlertClosed alertClosed)
	{
		NGUITools.SetActive(alertPanel.gameObject, true);
		if (okButton != null) {
			NGUITools.SetActive(okButton.gameObject, true);
		}
		if (homeButton != null) {
			NGUITools.SetActive(homeButton.gameObject, false);
		}
		label.text = message;
		label.MakePixelPerfect ();
		this.alertClosed = alertClosed;
		activePopup = PopupType.NORMAL;
	}

	/// <summary>
	/// Uses the same standard panel as Show, but hides OK and shows home. It formats
	/// reconnectAttempts into the localized template, and unlike Show it skips MakePixelPerfect.
	/// </summary>
	public void ShowReconnecting(AlertClosed alertClosed, int reconnectAttempts)
	{
		NGUITools.SetActive(alertPanel.gameObject, true);
		if (okButton != null) {
			NGUITools.SetActive(okButton.gameObject, false);
		}
		if (homeButton != null) {
			NGUITools.SetActive(homeButton.gameObject, true);
		}
		label.text = string.Format(Localization.Localize("AttemptingToReconnect"), reconnectAttempts);
		this.alertClosed = alertClosed;
		activePopup = PopupType.NORMAL;
	}

	public void ShowMetal(string message, string buttonMessage, AlertClosed alertClosed)
	{
		NGUITools.SetActive(metalPanel.gameObject, true);
		metalLabel.text = message;
		metalButtonLabel.text = buttonMessage;
		this.alertClosed = alertClosed;
		activePopup = PopupType.METAL;
	}

	public void Close()
	{
		if (activePopup == PopupType.NORMAL) {
			NGUITools.SetActive(alertPanel.gameObject, false);
		} else if (activePopup == PopupType.METAL) {
			NGUITools.SetActive(metalPanel.gameObject, false);
		}
		if (alertClosed != null) {
			alertClosed.Invoke();
		}
		activePopup = PopupType.NONE;
	}

	/// <summary>
	/// Same as Close but without running the callback, so whoever showed the popup is not notified.
	/// </summary>
	public void Hide()
	{
		if (activePopup == PopupType.NORMAL) {
			NGUITools.SetActive(alertPanel.gameObject, false);
		} else if (activePopup == PopupType.METAL) {
			NGUITools.SetActive(metalPanel.gameObject, false);
		}
		activePopup = PopupType.NONE;
	}

	/// <summary>
	/// Does nothing when no popup is active, because activePopup is then NONE.
	/// </summary>
	public void SetMessage(string message)
	{
		if (activePopup == PopupType.NORMAL) {
			label.text = message;
		} else if (activePopup == PopupType.METAL) {
			metalLabel.text = message;
		}
	}
}
