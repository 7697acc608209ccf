/*
 * Exposes the driver's gaze stabilizer, inverted, as a sensitivity slider. It loads a stored
 * sensitivity at init and saves edits after they settle.
 */
using UnityEngine;
using UnityEngine.UI;

public class GazeSensitivityAdjust : MonoBehaviour, ISettingInit, IDefaultableFloat
{
    public OpenSeeVRMDriver openSeeVRMDriver;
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
        // Sensitivity and stabilizer always sum to 1, so a stabilizer of 0.3 shows as 0.7.
        defaultValue = 1 - openSeeVRMDriver.gazeStabilizer;
        slider.value = defaultValue;
        string value = VSFConfig.GetConfig("GazeSensitivity", "");
        if (value != "")
        {
            float gazeSensitivity;
            if (Utility.ParseFloat(value, out gazeSensitivity))
            {
                slider.value = gazeSensitivity;
                // Applied directly because an unchanged slider value fires no OnChange.
                openSeeVRMDriver.gazeStabilizer = 1 - gazeSensitivity;
            }
        }
    }

    private void OnChange()
    {
        // With no driver, changes are neither applied nor saved.
        if (openSeeVRMDriver == null)
            return;
        openSeeVRMDriver.gazeStabilizer = 1 - slider.value;
        count = 0;
        changed = true;
    }

    private void FixedUpdate()
    {
        // Saves the sensitivity, not the stabilizer, about 61 fixed steps after the last edit.
        if (count > 60)
        {
            if (changed)
            {
                VSFConfig.SetConfig("GazeSensitivity", slider.value);
                changed = false;
            }
        }
        else
        {
            count++;
        }
    }
}
