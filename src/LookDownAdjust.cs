using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Restores and applies the driver's look-down adjustment.
/// </summary>
public class LookDownAdjust : MonoBehaviour, ISettingInit, IDefaultableFloat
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
        // Default is the driver's inspector value, needed by GetDefault for resets.
        defaultValue = openSeeVRMDriver.lookDownAdjustment;
        slider.value = defaultValue;
        string value = VSFConfig.GetConfig("LookDownAdjustment", "");
        if (value != "")
        {
            float lookDownAdjust;
            // Any parsable value is used unclamped.
            if (Utility.ParseFloat(value, out lookDownAdjust))
            {
                slider.value = lookDownAdjust;
                openSeeVRMDriver.lookDownAdjustment = lookDownAdjust;
            }
        }
    }

    private void OnChange()
    {
        if (openSeeVRMDriver == null)
            return;
        openSeeVRMDriver.lookDownAdjustment = slider.value;
        count = 0;
        changed = true;
    }

    /// <summary>
    /// Debounced save after more than 60 physics steps without change.
    /// </summary>
    private void FixedUpdate()
    {
        if (count > 60)
        {
            if (changed)
            {
                VSFConfig.SetConfig("LookDownAdjustment", slider.value);
                changed = false;
            }
        }
        else
        {
            count++;
        }
    }
}
