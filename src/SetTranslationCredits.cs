/*
 * Replaces a translation-credits placeholder in a text label with the localized string, and redoes
 * it when the language changes.
 */
using TMPro;
using UnityEngine;

public class SetTranslationCredits : MonoBehaviour, VSeeFace.ILocalizedString
{
    private string original;
    private TextMeshProUGUI text;

    void Start()
    {
        // The template is captured only once, so later calls still find the placeholder.
        if (text == null)
        {
            text = gameObject.GetComponent<TextMeshProUGUI>();
            original = text.text;
        }
        text.text = original.Replace("{translation_credits}", Localizer.localizer.Get("{translation_credits}"));
    }

    public void UpdateLocalizedString()
    {
        this.Start();
    }
}
