/*
 * Fills a TextMeshPro or TextMeshProUGUI on the same object with the translation of stringId, and
 * fills it again whenever LocalizationManager.CurrentLanguage changes.
 */
using UnityEngine;
using TMPro;
using I2.Loc;

public class LocalizePlatformSpecificScript : MonoBehaviour
{
    public string stringId;

    private TextMeshPro theText;
    private TextMeshProUGUI theTextUI;
    private string prevLanguage;

    void Awake()
    {
        theText = GetComponent<TextMeshPro>();
        // The UI text is looked up only when there is no 3D text; with neither, UpdateText does
        // nothing.
        if (theText == null)
        {
            theTextUI = GetComponent<TextMeshProUGUI>();
        }
        UpdateText();
    }

    private void UpdateText()
    {
        if (theText != null)
        {
            theText.text = Localize(stringId);
        }
        else if (theTextUI != null)
        {
            theTextUI.text = Localize(stringId);
        }
    }

    void Update()
    {
        // prevLanguage starts null, so the first Update with a non-null language repeats the
        // lookup Awake did.
        if (prevLanguage != LocalizationManager.CurrentLanguage)
        {
            UpdateText();
            prevLanguage = LocalizationManager.CurrentLanguage;
        }
    }

    public static string Localize(string id)
    {
        return LocalizationManager.GetTranslation(id);
    }

}
