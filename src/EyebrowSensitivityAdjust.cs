/*
 * Mirrors a slider into the driver's eyebrow sensitivity. It takes the default from the driver,
 * applies any stored value at init, and saves changes once edits stop.
 */
using UnityEngine;
using UnityEngine.UI;

public class EyebrowSensitivityAdjust : MonoBehaviour, ISettingInit, IDefaultableFloat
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
        // Reads the driver directly, so init requires openSeeVRMDriver to be assigned even though
        // OnChange tolerates null.
        defaultValue = openSeeVRMDriver.eyebrowSensitivity;
        slider.value = defaultValue;
        string value = VSFConfig.GetConfig("EyebrowSensitivity", "");
        if (value != "")
        {
            float eyebrowSensitivity;
            if (Utility.ParseFloat(value, out eyebrowSensitivity))
            {
                // If this differs from the default, it fires OnChange, which also marks the value
                // for saving.
                slider.value = eyebrowSensitivity;
                openSeeVRMDriver.eyebrowSensitivity = eyebrowSensitivity;
            }
        }
    }

    private void OnChange()
    {
        if (openSeeVRMDriver == null)
            return;
        openSeeVRMDriver.eyebrowSensitivity = slider.value;
        count = 0;
        changed = true;
    }

    private void FixedUpdate()
    {
        // About 61 fixed steps must pass after the last change before the write.
        if (count > 60)
        {
            if (changed)
            {
                VSFConfig.SetConfig("EyebrowSensitivity", slider.value);
                changed = false;
            }
        }
        else
        {
            count++;
        }
    }
}
