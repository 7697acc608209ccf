/*
 * Makes a toggle stand for one additive setting, targetValue, of the expression named by
 * ExpressionName. SettingInit turns the toggle on when the expression's additive flag equals
 * targetValue, and in that case stops the group from being switched off. A click records the
 * choice in the config under "Additive" plus the expression name and updates the fetched
 * expression's additive flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleAdditive : MonoBehaviour, ISettingInit
{
    public string expression = "";
    public ExpressionName expressionName;
    public OpenSeeVRMDriver openSeeVRMDriver;
    public OpenSeeVRMDriver.OpenSeeVRMExpression expressionData;
    public bool targetValue;
    public ToggleGroup toggleGroup;
    public Toggle toggle;
    private bool settingInitDone = false;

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
            return; // This one is not necessary for this component to work.
        }

        expression = expressionName.expression;
        openSeeVRMDriver = expressionName.openSeeVRMDriver;

        expressionData = openSeeVRMDriver.GetExpression(expression);

        toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener((a) =>
        {
            OnClick();
        });

        // The additive-true option is hidden for an expression whose trigger is "neutral".
        if (targetValue && expressionData.trigger == "neutral")
        {
            gameObject.SetActive(false);
        }

        if (expressionData.additive == targetValue)
        {
            toggle.isOn = true;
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
        // Only the toggle being switched on acts; off events are ignored, and a neutral expression
        // is never set to additive here.
        if (toggle.isOn && targetValue && expressionData.trigger != "neutral")
        {
            VSFConfig.SetConfig("Additive" + expression, "1");
            expressionData.additive = true;
        }
        else if (toggle.isOn && !targetValue)
        {
            VSFConfig.SetConfig("Additive" + expression, "0");
            expressionData.additive = false;
        }
    }
}
