/*
 * Binds a UI toggle to the eyebrow weight of one named expression, treating a weight above 0.5 as
 * on. Each change saves the state under "Eyebrow" plus the name and sets the weight to exactly 1
 * or 0.
 */
using UnityEngine.UI;
using UnityEngine;

[DefaultExecutionOrder(10)]
public class ToggleEyebrow : MonoBehaviour, ISettingInit
{
    public ExpressionName expressionName;
    public string expression = "";
    public OpenSeeVRMDriver openSeeVRMDriver;
    public OpenSeeVRMDriver.OpenSeeVRMExpression expressionData;
    public Toggle toggle;

    private bool settingInitDone = false;

    // Start is called before the first frame update
    void Start()
    {
        SettingInit();
    }

    public void SettingInit()
    {
        if (settingInitDone)
        {
            return;
        }
        settingInitDone = true;
        if (expressionName == null)
        {
            return;
        }
        expression = expressionName.expression;
        openSeeVRMDriver = expressionName.openSeeVRMDriver;
        expressionData = openSeeVRMDriver.GetExpression(expression);
        toggle = GetComponent<Toggle>();
        // The listener is attached before isOn is set, so a change of value here runs OnClick and
        // writes the config during set-up.
        toggle.onValueChanged.AddListener((a) => { OnClick(); });
        // A weight of exactly 0.5 counts as off; a weight such as 0.7 shows as on, and the next
        // change replaces it with 1 or 0.
        if (expressionData.eyebrowWeight > 0.5f)
        {
            toggle.isOn = true;
        }
        else
        {
            toggle.isOn = false;
        }
    }

    public void OnClick()
    {
        expressionData = openSeeVRMDriver.GetExpression(expression);
        VSFConfig.SetConfig("Eyebrow"+expression, toggle.isOn);
        if (toggle.isOn)
        {
            if (expressionData != null)
            {
                expressionData.eyebrowWeight = 1;
            }
        }
        else
        {
            if (expressionData != null)
            {
                expressionData.eyebrowWeight = 0;
            }
        }
    }
}
