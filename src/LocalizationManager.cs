/*
 * A scene singleton that sets the language from the saved "lang" preference on Awake, defaulting
 * to tr, and forwards key lookups to Lang.
 */
using UnityEngine;

public class LocalizationManager : MonoBehaviour
{
    public static LocalizationManager instance;

    private void Awake()
    {
        LocalizationManager.instance = this;
        Lang.setLanguage(PlayerPrefs.GetString("lang", "tr"));
    }

    public string GetLocalizedValue(string key)
    {
        return Lang.getString(key);
    }
}
