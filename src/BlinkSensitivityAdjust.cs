/*
 * Turns a slider value into the driver's eye closed and opened thresholds, loads a stored
 * non-negative value at init, and saves edits once they settle.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlinkSensitivityAdjust : MonoBehaviour, ISettingInit, IDefaultableFloat
{
    public OpenSeeVRMDriver openSeeVRMDriver;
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
        defaultValue = 0.15f;
        slider.value = defaultValue;
        string value = VSFConfig.GetConfig("BlinkSensitivity", "");
        // With no driver the stored value is not read, and the slider keeps its default.
        if (openSeeVRMDriver != null && value != "")
        {
            float sensitivity;
            if(Utility.ParseFloat(value, out sensitivity))
            {
                if (sensitivity < 0)
                    sensitivity = 0;
                slider.value = sensitivity;
            }
        }
        // Applies the thresholds even if the slider value did not change.
        OnChange();
    }

    private void OnChange()
    {
        if (openSeeVRMDriver == null)
            return;
        // Both thresholds are offsets capped at 1: the default 0.15 gives 0.4 closed and 0.825
        // opened.
        openSeeVRMDriver.eyeClosedThreshold = Mathf.Min(0.25f + slider.value, 1f);
        openSeeVRMDriver.eyeOpenedThreshold = Mathf.Min(1f, 0.675f + slider.value);
        // Resetting count postpones the save until about 61 fixed steps pass without a change.
        count = 0;
        changed = true;
    }

    private void FixedUpdate()
    {
        if (count > 60)
        {
            if (changed)
            {
                VSFConfig.SetConfig("BlinkSensitivity", slider.value);
                changed = false;
            }
        }
        else
        {
            count++;
        }
    }
}
