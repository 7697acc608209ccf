/*
 * Fills the benchmark result texts from templates that are held in the two text fields themselves.
 * Start captures the templates once, and UpdateLocalizedString recaptures them after the texts are
 * relocalized. ShowResults then replaces the placeholders with model names and frame rates.
 */
using UnityEngine;
using TMPro;
using VSeeFace;
using UnityEngine.UI;

public class PerformanceResults : MonoBehaviour, ILocalizedString
{
    public TextMeshProUGUI recommendation;
    public TextMeshProUGUI results;
    public Dropdown qualityDropdown;

    private string recStr;
    private string resStr;

    void Start()
    {
        if (recStr == null)
        {
            recStr = recommendation.text;
        }
        if (resStr == null)
        {
            resStr = results.text;
        }
    }

    public void UpdateLocalizedString()
    {
        recStr = recommendation.text;
        resStr = results.text;
    }

    private string GetModelName(int i)
    {
        // Model index i reads dropdown option i + 1, so option 0 is never used as a model name.
        string text = qualityDropdown.options[i + 1].text;

        // Removes a trailing parenthetical, so "Name (detail)" becomes "Name". A match at index 0
        // is left alone.
        int idx = text.LastIndexOf(" (");
        if (idx > 0)
        {
            return text.Substring(0, idx);
        }
        idx = text.LastIndexOf("（");
        if (idx > 0)
        {
            return text.Substring(0, idx);
        }
        idx = text.LastIndexOf("っと速いかろう");
        if (idx > 0)
        {
            return "もっと速いかろうじて…";
        }

        return text;
    }

    public void ShowResults(int optimalFps, int optimalModel, System.Tuple<float, int>[] bestResults)
    {
        gameObject.SetActive(true);
        // {1} receives the recommended model's name and {2} the recommended frame rate.
        recommendation.text = recStr.Replace("{1}", GetModelName(optimalModel)).Replace("{2}", optimalFps.ToString());
        results.text = resStr;
        // Expects placeholders {m0} to {m6} and {f0} to {f6}, so bestResults needs at least seven
        // entries. A rate of 23.456 is shown as "23.46 fps".
        for (int i = 0; i < 7; i++)
        {
            results.text = results.text.Replace("{m" + i + "}", GetModelName(i));
            results.text = results.text.Replace("{f" + i + "}", bestResults[i].Item1.ToString("0.##") + " fps");
        }
    }
}
