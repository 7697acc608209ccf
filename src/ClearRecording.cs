/*
 * When its button is clicked, clears one calibration expression, named at startup from the linked
 * expression name, then sets QuitCheck.dirty; without that link, no click handler is added.
 */
using UnityEngine;
using UnityEngine.UI;
using OpenSee;

public class ClearRecording : MonoBehaviour
{
	public ExpressionName expressionName;
	public OpenSeeExpression openSeeExpression;
	public string expression = "";
	private void Start()
	{
		if(expressionName == null)
		{
			// No point in using this object.
			return;
		}
		expression = expressionName.expression;
		Button button = GetComponent<Button>();
		button.onClick.AddListener(OnClick);
	}

	private void OnClick()
	{
		if (expression == "" || openSeeExpression == null)
		{
			return;
		}
		// The name is set only for the ClearExpression call, then emptied again.
		openSeeExpression.calibrationExpression = expression;
		openSeeExpression.ClearExpression();
		openSeeExpression.calibrationExpression = "";
		QuitCheck.dirty = true;
	}
}
