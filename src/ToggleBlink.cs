/*
 * Binds a UI toggle to the blinking flag of one named expression. SettingInit takes the expression
 * name and driver from expressionName and sets the toggle from the stored data. Each later change
 * saves the state under "Blink" plus the name and updates the driver's expression.
 */
using UnityEngine.UI;
using UnityEngine;

[DefaultExecutionOrder(10)]
public class ToggleBlink : MonoBehaviour, ISettingInit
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
        // Start and any ISettingInit caller may both run this; only the first call does anything.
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
        // The listener is already attached, so if this changes isOn, OnClick runs and writes the
        // config during set-up.
        toggle.isOn = expressionData.enableBlinking;
    }

    public void OnClick()
    {
        VSFConfig.SetConfig("Blink"+expression, toggle.isOn);
        // The expression is looked up again on each change; a null result skips the update, but
        // the config write above has already happened.
        expressionData = openSeeVRMDriver.GetExpression(expression);
        if (expressionData != null)
        {
            expressionData.enableBlinking = toggle.isOn;
        }
    }
}
