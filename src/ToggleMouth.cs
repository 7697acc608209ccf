/*
 * Lets a toggle switch viseme mouth movement on or off for one named expression, taking the
 * expression name and the driver from an ExpressionName component. The toggle starts from the
 * expression's own enableVisemes. Clicks save the value under "Mouth" plus the expression name.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleMouth : MonoBehaviour, ISettingInit
{
    public string expression = "";
    public ExpressionName expressionName = null;
    public OpenSeeVRMDriver openSeeVRMDriver = null;
    public OpenSeeVRMDriver.OpenSeeVRMExpression expressionData = null;
    public Toggle toggle;
    bool settingInitDone;

    void Start()
    {
        SettingInit();
    }

    public void SettingInit()
    {
        if (settingInitDone) return;
        settingInitDone = true;

        // Without an ExpressionName, nothing is wired up.
        if (expressionName == null) return;
        expression = expressionName.expression;
        openSeeVRMDriver = expressionName.openSeeVRMDriver;
        expressionData = openSeeVRMDriver.GetExpression(expression);
        toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(delegate {
            OnClick();
        });
        // This is set after the listener is attached, so if it changes the toggle, OnClick saves
        // the value straight away.
        toggle.isOn = expressionData.enableVisemes;
    }

    public void OnClick()
    {
        VSFConfig.SetConfig("Mouth" + expression, toggle.isOn);
        // The expression is looked up again on each click. A null result skips the update, but the
        // setting is still saved.
        expressionData = openSeeVRMDriver.GetExpression(expression);
        if(expressionData != null) expressionData.enableVisemes = toggle.isOn;
    }
}
