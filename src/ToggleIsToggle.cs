/*
 * Each instance stands for one targetValue of a named expression's toggle flag. The instance is on
 * when the flag equals its targetValue, and turning it on sets the flag to that value. Turning it
 * off leaves the flag as it is.
 */
using UnityEngine.UI;
using UnityEngine;

[DefaultExecutionOrder(10)]
public class ToggleIsToggle : MonoBehaviour, ISettingInit
{
    public ExpressionName expressionName;
    public string expression = "";
    public OpenSeeVRMDriver openSeeVRMDriver;
    public OpenSeeVRMDriver.OpenSeeVRMExpression expressionData;
    public bool targetValue;
    public ToggleGroup toggleGroup;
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
        toggle.onValueChanged.AddListener((a) => { OnClick(); });
        if (expressionData.toggle == targetValue)
        {
            toggle.isOn = true;
            // Once an instance is on at set-up, its group can no longer have every toggle switched
            // off.
            toggleGroup.allowSwitchOff = false;
        }
        else
        {
            toggle.isOn = false;
        }
    }

    public void OnClick()
    {
        expressionData = openSeeVRMDriver.GetExpression(expression);
        // Turning the toggle off writes nothing to the expression, so another toggle must set the
        // flag.
        if (toggle.isOn && targetValue)
        {
            expressionData.toggle = true;
        }
        else if (toggle.isOn && !targetValue)
        {
            expressionData.toggle = false;
        }
        // The flag is saved on every change, including an off change that left it unchanged.
        VSFConfig.SetConfig("IsToggle" + expression, expressionData.toggle);
    }
}
