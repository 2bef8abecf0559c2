/*
 * Picks the UI language from the device's system language when the object starts and keeps the
 * object across scene loads.
 */
using UnityEngine;

public class LanguageDetection : MonoBehaviour 
{
    public Localization localization;

    public static LanguageDetection languageDetection;
    void Awake()
    {
        // Set in Awake so that Instance is available before any Start runs.
        languageDetection = this;
		DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        string systemLanguage = Application.systemLanguage.ToString();
        Debug.Log("System language is: " + systemLanguage);
        switch (systemLanguage)
        {
            case "English":
            case "Italian":
                localization.currentLanguage = systemLanguage;
                break;
            // Only English and Italian are kept; for example, "French" falls back to "English".
            default:
                localization.currentLanguage = "English";
                break;
        }
    }

    public static LanguageDetection Instance
    {
        get { return languageDetection; }
    }

    public string CurrentLanguage()
    {
        return localization.currentLanguage;
    }
}
