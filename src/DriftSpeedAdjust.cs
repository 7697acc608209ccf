/*
 * Exposes the IK target's drift factor as a percentage slider. It loads a stored fraction and
 * saves the fraction after edits settle.
 */
using OpenSee;
using UnityEngine;
using UnityEngine.UI;

public class DriftSpeedAdjust : MonoBehaviour, ISettingInit, IDefaultableFloat
{
    public OpenSeeIKTarget openSeeIKTarget;
    private Slider slider;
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
        // The default mirrors the target's current factor, so 0.5 shows as 50.
        defaultValue = openSeeIKTarget.driftFactor * 100;
        slider.value = defaultValue;
        string value = VSFConfig.GetConfig("DriftSpeed", "");
        if (value != "")
        {
            float driftFactor;
            if (Utility.ParseFloat(value, out driftFactor))
            {
                // Stored values outside 0..0.98 are ignored, and the slider keeps the default.
                if(driftFactor >= 0 && driftFactor <= 0.98f)
                {
                    // If this differs from the current value, it fires OnChange, which marks the
                    // value for saving again.
                    slider.value = 100 * driftFactor;
                    openSeeIKTarget.driftFactor = driftFactor;
                }
            }
        }
    }

    private void OnChange()
    {
        // Without a target, changes are neither applied nor saved.
        if (openSeeIKTarget == null)
            return;
        openSeeIKTarget.driftFactor = slider.value / 100;
        count = 0;
        changed = true;
    }

    private void FixedUpdate()
    {
        if (count > 60)
        {
            if (changed)
            {
                // Saved as a fraction: a slider at 25 stores 0.25.
                VSFConfig.SetConfig("DriftSpeed", slider.value / 100);
                changed = false;
            }
        }
        else
        {
            count++;
        }
    }
}
