/*
 * Edits the transition time of the expression named by ExpressionName through a slider and saves
 * it as "Transition" plus the expression name. When no ExpressionName is linked, SettingInit
 * returns early without fetching a slider. Otherwise it seeds the slider from the expression's
 * transitionTime, not from the 150 default. Start then passes the slider to
 * MagicSliders.ApplyMagic.
 */
using UnityEngine;
using UnityEngine.UI;

public class TransitionAdjust : MonoBehaviour, ISettingInit, IDefaultableFloat
{
    public string expression = "";
    public ExpressionName expressionName;
    public OpenSeeVRMDriver openSeeVRMDriver;
    public OpenSeeVRMDriver.OpenSeeVRMExpression expressionData;
    private Slider slider;
    private int count = 0;
    private bool changed = false;
    private bool settingInitDone = false;
    private float defaultValue;
    public float GetDefault()
    {
        return defaultValue;
    }

    void Start()
    {
        SettingInit();
        MagicSliders.ApplyMagic(slider);
    }

    public void SettingInit()
    {
        if (settingInitDone)
        {
            return;
        }

        settingInitDone = true;

        if(expressionName == null)
        {
            return; // This one is not necessary.
        }

        expression = expressionName.expression;
        openSeeVRMDriver = expressionName.openSeeVRMDriver;

        expressionData = openSeeVRMDriver.GetExpression(expression);

        slider = GetComponent<Slider>();
        slider.onValueChanged.AddListener((a) =>
        {
            OnChange();
        });

        defaultValue = 150f;
        if (expressionData != null)
        {
            slider.value = expressionData.transitionTime;
        }
    }

    private void OnChange()
    {
        // The expression is fetched again on each change; if it is null, no transition time is
        // set, but the value is still queued for saving.
        expressionData = openSeeVRMDriver.GetExpression(expression);

        if (expressionData != null)
        {
            expressionData.transitionTime = slider.value;
        }

        count = 0;
        changed = true;
    }

    private void FixedUpdate()
    {
        if (count > 60)
        {
            if (changed)
            {
                VSFConfig.SetConfig("Transition" + expression, slider.value);
                changed = false;
            }
        }
        else
        {
            count += 1;
        }
    }
}
