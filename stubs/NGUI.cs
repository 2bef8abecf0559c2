// Stand-in for NGUI (UI widgets, tweeners, NGUITools, Localization): the members the game's scripts use.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;

	public float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}

	public Transform cachedTransform
	{
		get { return transform; }
	}

	/// <summary>
	/// Does nothing here, whereas NGUI adjusts the widget's size and position to whole pixels.
	/// </summary>
	public void MakePixelPerfect()
	{
	}
}

public class UISprite : UIWidget
{
	public string spriteName;
}

public class UILabel : UIWidget
{
	public static Action<UILabel> TextChanged;

	public int maxLineCount;
	public int lineWidth;
	string mText = "";

	public string text
	{
		get { return mText; }
		set
		{
			if (value == null) value = "";
			if (mText == value) return;
			mText = value;
			if (TextChanged != null && gameObject.activeInHierarchy) TextChanged(this);
		}
	}
}

public class UIPanel : MonoBehaviour
{
	public Vector4 clipRange;
}

public class UIImageButton : MonoBehaviour
{
	public bool isEnabled = true;
}

public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	public void OnClick()
	{
		UIImageButton button = GetComponent<UIImageButton>();
		if (!enabled || string.IsNullOrEmpty(functionName) || (button != null && !button.isEnabled)) return;
		(target != null ? target : gameObject).SendMessage(functionName, gameObject);
	}
}

public class UIGrid : MonoBehaviour
{
	/// <summary>
	/// Cells are stacked in one column at a fixed 200-unit spacing and are always sorted by name.
	/// NGUI's UIGrid instead uses its cellWidth, cellHeight and arrangement settings and sorts only
	/// when asked.
	/// </summary>
	const float cellHeight = 200f;

	public static int SortByName(Transform a, Transform b)
	{
		return string.Compare(a.name, b.name, StringComparison.Ordinal);
	}

	public void Reposition()
	{
		List<Transform> cells = new List<Transform>();
		foreach (Transform child in transform)
		{
			if (child.gameObject.activeSelf) cells.Add(child);
		}
		cells.Sort(SortByName);
		for (int i = 0; i < cells.Count; i++)
		{
			cells[i].localPosition = new Vector3(0f, -i * cellHeight, cells[i].localPosition.z);
		}
	}
}

public class UIInput : MonoBehaviour
{
	public UILabel label;
	public GameObject eventReceiver;
	public string functionName = "OnSubmit";
	string mText = "";

	public string text
	{
		get { return mText; }
		set
		{
			mText = value ?? "";
			if (label != null) label.text = mText;
		}
	}

	public void Submit()
	{
		(eventReceiver != null ? eventReceiver : gameObject).SendMessage(functionName, mText);
	}
}

public class UISlider : MonoBehaviour
{
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";
	float mValue = 1f;

	public float sliderValue
	{
		get { return mValue; }
		set
		{
			value = Math.Max(0f, Math.Min(1f, value));
			if (mValue == value) return;
			mValue = value;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName)) eventReceiver.SendMessage(functionName, mValue);
		}
	}
}

public class UICheckbox : MonoBehaviour
{
	public bool startsChecked = true;
	public GameObject eventReceiver;
	public string functionName = "OnActivate";
	bool mChecked = true;

	public bool isChecked
	{
		get { return mChecked; }
		set
		{
			if (mChecked == value) return;
			mChecked = value;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName)) eventReceiver.SendMessage(functionName, mChecked);
		}
	}
}

public class UISpriteAnimation : MonoBehaviour
{
	/// <summary>
	/// Empty here, whereas NGUI's Reset restarts the animation from its first frame.
	/// </summary>
	public void Reset()
	{
	}
}

// An enabled tweener moves its factor toward 1 (forward) or 0 each frame, in unscaled time as NGUI does; at the end it disables itself.
public abstract class UITweener : MonoBehaviour
{
	public float duration = 1f;
	public GameObject eventReceiver;
	public string callWhenFinished;
	float factor;
	bool forward = true;

	public void Play(bool forward)
	{
		this.forward = forward;
		enabled = true;
	}

	protected void Update()
	{
		float end = forward ? 1f : 0f;
		float step = duration > 0f ? Engine.frameTime / duration : 1f;
		factor = forward ? Math.Min(1f, factor + step) : Math.Max(0f, factor - step);
		OnUpdate(factor);
		if (factor != end) return;
		enabled = false;
		if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished)) eventReceiver.SendMessage(callWhenFinished, this);
	}

	protected abstract void OnUpdate(float factor);
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor)
	{
		transform.localPosition = from * (1f - factor) + to * factor;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float factor)
	{
		transform.localScale = from * (1f - factor) + to * factor;
	}
}

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 pos;
	}

	public static MouseOrTouch currentTouch = new MouseOrTouch();
}

public static class NGUITools
{
	public static float soundVolume = 1f;

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	/// <summary>
	/// Plays nothing here, whereas NGUI plays the clip through an AudioSource at soundVolume.
	/// </summary>
	public static void PlaySound(AudioClip clip)
	{
	}
}

// Texts come from the TextAsset named after the language (Resources.Load), "Key = Value" lines.
public class Localization : MonoBehaviour
{
	static Localization instance;
	string mLanguage;
	Dictionary<string, string> mDictionary = new Dictionary<string, string>();

	void Awake()
	{
		if (instance == null) instance = this;
	}

	void OnDestroy()
	{
		if (instance == this) instance = null;
	}

	public string currentLanguage
	{
		get { return mLanguage; }
		set
		{
			if (mLanguage == value) return;
			mLanguage = value;
			mDictionary.Clear();
			TextAsset asset = value == null ? null : Resources.Load(value) as TextAsset;
			if (asset == null) return;
			foreach (string line in asset.text.Split('\n'))
			{
				int eq = line.IndexOf('=');
				if (eq <= 0 || line.StartsWith("//")) continue;
				mDictionary[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
			}
		}
	}

	public static string Localize(string key)
	{
		if (instance == null) instance = FindObjectOfType(typeof(Localization)) as Localization;
		if (instance == null) return key;
		if (instance.mLanguage == null) instance.currentLanguage = "English";
		string val;
		return instance.mDictionary.TryGetValue(key, out val) ? val : key;
	}
}
