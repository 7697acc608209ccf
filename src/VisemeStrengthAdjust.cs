/*
 * Reduces viseme strength on the VRM driver with a slider saved under "MouthReduction". The slider
 * holds the reduction, and the driver's visemeFactor is set to one minus it, so the default of 0
 * leaves the factor at 1. A saved value is applied as parsed, with no range check in this class.
 * Slider changes are saved after the FixedUpdate delay.
 */
using UnityEngine;
using UnityEngine.UI;

public class VisemeStrengthAdjust : MonoBehaviour, ISettingInit, IDefaultableFloat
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

        defaultValue = 0f;
        slider.value = defaultValue;
        string value = VSFConfig.GetConfig("MouthReduction", "0");

        float parsedValue;
        if (openSeeVRMDriver != null && value != "" && Utility.ParseFloat(value, out parsedValue))
        {
            slider.value = parsedValue;
            openSeeVRMDriver.visemeFactor = 1f - parsedValue;
        }
    }

    private void OnChange()
    {
        if (openSeeVRMDriver == null)
        {
            return;
        }

        // Example: a slider value of 0.3 gives a visemeFactor of 0.7.
        openSeeVRMDriver.visemeFactor = 1f - slider.value;
        count = 0;
        changed = true;
    }

    private void FixedUpdate()
    {
        if (count > 60)
        {
            if (changed)
            {
                VSFConfig.SetConfig("MouthReduction", slider.value);
                changed = false;
            }
        }
        else
        {
            count += 1;
        }
    }
}
