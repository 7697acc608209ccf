/*
 * Controls the VRM driver's viseme gain with a slider saved under "VisemeGainOverdrive". When no
 * driver is linked, defaultValue stays 0 and the saved value is neither loaded nor applied. Loaded
 * values are clamped to 1..3 before they reach the slider and the driver. Later slider changes go
 * straight to gain and are saved after more than 60 fixed steps without another change.
 */
using UnityEngine;
using UnityEngine.UI;

public class VisemeGainAdjust : MonoBehaviour, ISettingInit, IDefaultableFloat
{
    public OpenSeeVRMDriver openSeeVRMDriver;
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

        if (openSeeVRMDriver != null)
        {
            defaultValue = openSeeVRMDriver.gain;
            slider.value = defaultValue;
        }
        string value = VSFConfig.GetConfig("VisemeGainOverdrive", "");

        float parsedValue;
        if (openSeeVRMDriver != null && value != "" && Utility.ParseFloat(value, out parsedValue))
        {
            // Example: a saved 4.2 loads as 3, and a saved 0.5 loads as 1.
            if (parsedValue > 3.0f)
            {
                parsedValue = 3.0f;
            }

            if (parsedValue < 1.0f)
            {
                parsedValue = 1.0f;
            }

            slider.value = parsedValue;
            openSeeVRMDriver.gain = parsedValue;
        }
    }

    private void OnChange()
    {
        if (openSeeVRMDriver == null)
        {
            return;
        }

        openSeeVRMDriver.gain = slider.value;
        count = 0;
        changed = true;
    }

    private void FixedUpdate()
    {
        if (count > 60)
        {
            // After a save, changed is cleared, so nothing is written again until the slider
            // moves.
            if (changed)
            {
                VSFConfig.SetConfig("VisemeGainOverdrive", slider.value);
                changed = false;
            }
        }
        else
        {
            count += 1;
        }
    }
}
