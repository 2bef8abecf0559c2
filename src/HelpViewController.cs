/*
 * Shows localized help text in a scroll panel that slides in and out. Start sizes the clip area
 * and label width to the screen in a layout 640 units tall. It picks English or Italian text and
 * falls back to English for any other language.
 */
using UnityEngine;

public class HelpViewController : MonoBehaviour, IFocusable
{
	public TweenPosition tweenPosition;
	public UILabel helpLabel;

	public TextAsset englishHelp;
	public TextAsset italianHelp;

	public UIPanel scrollViewContentsPanel;

	void Start()
	{
		float minPad = 20.0f;
		float topHeight = 106.0f;
		float h = 640.0f;
		float scale = h / Screen.height;
		int w = (int)(Screen.width*scale - minPad*2);
		
		// Cap the panel width clip range
		if (w > (1136 - minPad*2))
		{
			w = 1136 - ((int)(minPad*2));
		}
		
		// The clip covers the height below a 106-unit top bar, centred 267 units down when h is
		// 640.
		scrollViewContentsPanel.clipRange = new Vector4(0, (-h + topHeight) * 0.5f, w, h - topHeight);
		
		Vector3 localPos = helpLabel.transform.localPosition;
		helpLabel.lineWidth = w - ((int)(minPad*2));
		localPos.x = -helpLabel.lineWidth * 0.5f;
		helpLabel.transform.localPosition = localPos;
		
		switch (LanguageDetection.Instance.CurrentLanguage())
		{
		case "English":
			this.helpLabel.text = this.englishHelp.text;
			break;
		case "Italian":
			this.helpLabel.text = this.italianHelp.text;
			break;
		default:
			this.helpLabel.text = this.englishHelp.text;
			break;
		}
	}

	void OnDestroy() {
		FocusController.Instance.Remove (this);
	}

	public void Show()
	{
		this.tweenPosition.Play(true);
		FocusController.Instance.Push (this);
	}

	public void Close()
	{
		this.tweenPosition.Play(false);
		FocusController.Instance.Remove (this);
	}
}
