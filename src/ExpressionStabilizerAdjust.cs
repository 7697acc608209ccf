/*
 * Binds a slider to the expression component's integer stabilizer setting. It loads a stored
 * integer at init and saves edits after a pause.
 */
using OpenSee;
using UnityEngine;
using UnityEngine.UI;

public class ExpressionStabilizerAdjust : MonoBehaviour, ISettingInit, IDefaultableFloat
{
    public OpenSeeExpression openSeeExpression;
    public Slider slider;
    private int count;
    private bool changed;
    private bool settingInitDone = false;
    private float defaultValue;

    public float GetDefault() => defaultValue;

    void Start()
    {
        SettingInit();
    }

    public void SettingInit()
    {
        if (settingInitDone)
            return;
        settingInitDone = true;

        slider = GetComponent<Slider>();
        slider.onValueChanged.AddListener(a => OnChange());
        // The default is whatever the component holds before any stored value is applied.
        defaultValue = openSeeExpression.expressionStabilizer;
        slider.value = defaultValue;
        string value = VSFConfig.GetConfig("ExpressionStabilizer", "");
        if (value != "")
        {
            int expressionStabilizer;
            // Only whole numbers parse: a stored "2.5" is ignored and the default remains.
            if (int.TryParse(value, out expressionStabilizer))
            {
                slider.value = expressionStabilizer;
                openSeeExpression.expressionStabilizer = expressionStabilizer;
            }
        }
    }

    private void OnChange()
    {
        // With no component attached, edits change only the slider and are never saved.
        if (openSeeExpression == null)
            return;
        // The cast truncates, so 3.7 becomes 3.
        openSeeExpression.expressionStabilizer = (int)slider.value;
        count = 0;
        changed = true;
    }

    /// <summary>
    /// Debounced save after more than 60 physics steps; the applied integer value is written.
    /// </summary>
    private void FixedUpdate()
    {
        // count passes 60 about 61 fixed steps after OnChange zeroes it.
        if (count > 60)
        {
            if (changed)
            {
                VSFConfig.SetConfig("ExpressionStabilizer", (int)slider.value);
                changed = false;
            }
        }
        else
        {
            count++;
        }
    }
}
