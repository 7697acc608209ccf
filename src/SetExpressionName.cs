/*
 * Turns an expression id or trigger into a display label: underscores become spaces, then the
 * words are put in invariant title case, so "mouth_OPEN" becomes "Mouth Open".
 */
using UnityEngine;
using UnityEngine.UI;
using static OpenSeeVRMDriver;
using System.Globalization;

public class SetExpressionName : MonoBehaviour
{
    public ExpressionName expressionName;
    public Text textField;

    void Start()
    {
        textField.text = GetName(expressionName);
    }

    public static string GetName(ExpressionName expressionName)
    {
        // Lowercasing first makes the result the same whatever the case of the input.
        return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(expressionName.expression.Replace("_", " ").ToLower());
    }

    public static string GetName(OpenSeeVRMExpression expressionData)
    {
        return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(expressionData.trigger.Replace("_", " ").ToLower());
    }
}
