using UnityEngine;
using UnityEngine.UI;
using OpenSee;

/// <summary>
/// The record toggle of an expression row: while on, the detector records calibration samples for
/// the row's expression.
/// </summary>
public class RecordExpression : MonoBehaviour
{
    public ExpressionName expressionName;
    public OpenSeeExpression openSeeExpression;

    void Start()
    {
        GetComponent<Toggle>().onValueChanged.AddListener(SetRecording);
    }

    public void SetRecording(bool on)
    {
        if (expressionName == null || openSeeExpression == null)
            return;
        openSeeExpression.calibrationExpression = on ? expressionName.expression : "";
        openSeeExpression.recording = on;
        QuitCheck.dirty = true;
    }
}
