/*
 * Keeps the IK target's smooth value in step with a slider and saves it under "Smooth". The
 * default comes from the target's current smooth value. A parsed saved value replaces it with no
 * range check in this class. Changes go to the target at once, and saving is delayed in
 * FixedUpdate.
 */
using UnityEngine;
using UnityEngine.UI;

public class SmoothAdjust : MonoBehaviour, ISettingInit, IDefaultableFloat
{
    public OpenSee.OpenSeeIKTarget openSeeIKTarget;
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
    }

    public void SettingInit()
    {
        if (settingInitDone)
        {
            return;
        }

        settingInitDone = true;

        slider = GetComponent<Slider>();
        slider.onValueChanged.AddListener((a) =>
        {
            OnChange();
        });

        defaultValue = openSeeIKTarget.smooth;
        slider.value = defaultValue;
        string value = VSFConfig.GetConfig("Smooth", "");

        float parsedValue;
        if (value != "" && Utility.ParseFloat(value, out parsedValue))
        {
            slider.value = parsedValue;
            openSeeIKTarget.smooth = parsedValue;
        }
    }

    private void OnChange()
    {
        if (openSeeIKTarget == null)
        {
            return;
        }

        openSeeIKTarget.smooth = slider.value;
        count = 0;
        changed = true;
    }

    private void FixedUpdate()
    {
        // The counter only advances while a change is pending, so it stays idle otherwise and
        // starts again from 0 at the next OnChange.
        if (!changed)
        {
            return;
        }

        if (count > 60)
        {
            if (changed)
            {
                VSFConfig.SetConfig("Smooth", slider.value);
                changed = false;
            }
        }
        else
        {
            count += 1;
        }
    }
}
