/*
 * On Start, puts the string for its key into its Text, through LocalizationManager if one exists
 * and straight from Lang otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizedText : MonoBehaviour
{
    public string key;

    private void Start()
    {
        string localizedValue = this.GetLocalizedValue();
        if (localizedValue != null)
        {
            base.GetComponent<Text>().text = localizedValue;
        }
    }

    public string GetLocalizedValue()
    {
        if (LocalizationManager.instance != null)
        {
            return LocalizationManager.instance.GetLocalizedValue(this.key);
        }
        // Without a manager, the saved language is loaded first if none is set yet.
        if (Lang.currentLang == null)
        {
            Lang.setLanguage(PlayerPrefs.GetString("lang", "tr"));
        }
        return Lang.getString(this.key);
    }
}
