/*
 * Ties a UI slider to the VRM driver's mouth stabilizer values, with the slider holding one minus
 * the stabilizer. SettingInit takes the driver's current stabilizer as the default. It then
 * overrides that with the saved "MouthSensitivity" value when one parses. Each slider change
 * updates the driver at once and restarts a tick counter. FixedUpdate writes the value to the
 * config only after more than 60 fixed steps pass with no further change.
 */
using UnityEngine;
using UnityEngine.UI;

public class MouthSensitivityAdjust : MonoBehaviour, ISettingInit, IDefaultableFloat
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

        // Example: a stabilizer of 0.3 gives a default slider value of 0.7.
        defaultValue = 1f - openSeeVRMDriver.mouthStabilizer;
        slider.value = defaultValue;
        string value = VSFConfig.GetConfig("MouthSensitivity", "");

        float parsedValue;
        if (openSeeVRMDriver != null && value != "" && Utility.ParseFloat(value, out parsedValue))
        {
            if (parsedValue > 1f)
            {
                parsedValue = 1f;
            }

            if (parsedValue < 0.0f)
            {
                parsedValue = 0.0f;
            }

            slider.value = parsedValue;
            openSeeVRMDriver.mouthStabilizer = 1f - parsedValue;
            // The wide stabilizer sits 0.1 above the normal one, capped at 1: a value of 0.7 gives
            // 0.3 and 0.4, while 0.05 gives 0.95 and 1.0.
            openSeeVRMDriver.mouthStabilizerWide = Mathf.Clamp(1f - parsedValue + 0.1f, 0f, 1f);
        }
    }

    private void OnChange()
    {
        if (openSeeVRMDriver == null)
        {
            return;
        }

        openSeeVRMDriver.mouthStabilizer = 1f - slider.value;
        openSeeVRMDriver.mouthStabilizerWide = Mathf.Clamp(1f - slider.value + 0.1f, 0f, 1f);
        count = 0;
        changed = true;
    }

    private void FixedUpdate()
    {
        if (count > 60)
        {
            if (changed)
            {
                VSFConfig.SetConfig("MouthSensitivity", slider.value);
                changed = false;
            }
        }
        else
        {
            count += 1;
        }
    }
}
