/*
 * Binds a slider to the driver's blink smoothing and restores a saved value. The value is saved
 * again only after the slider has stayed unchanged for about 60 fixed steps.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlinkSmoothing : MonoBehaviour, ISettingInit, IDefaultableFloat
{
    public OpenSeeVRMDriver openSeeVRMDriver;
    private Slider slider;
    private int count;
    private bool changed;
    private bool settingInitDone;
    private float defaultValue;

    public float GetDefault() {
        return defaultValue;
    }

    void Start() {
        SettingInit();
    }

    public void SettingInit()
    {
        // SettingInit may be called before Start, so it runs only once.
        if (settingInitDone)
            return;
        settingInitDone = true;
        slider = GetComponent<Slider>();
        slider.onValueChanged.AddListener((float value) => { OnChange(); });
        defaultValue = openSeeVRMDriver.blinkSmoothing;
        slider.value = defaultValue;
        var existing = VSFConfig.GetConfig("BlinkSmoothing", "");
        if (openSeeVRMDriver != null && existing != "" && Utility.ParseFloat(existing, out var value))
        {
            // Saved values are clamped to the range 0.005 to 0.995.
            if (value > 0.995f)
                value = 0.995f;
            if (value < 0.005f)
                value = 0.005f;
            slider.value = value;
        }
        OnChange();
    }

    void OnChange()
    {
        if (openSeeVRMDriver == null)
            return;
        openSeeVRMDriver.blinkSmoothing = slider.value;
        // Each change restarts the countdown. The save happens on the 62nd fixed step, which is
        // about 1.2 s at Unity's default 0.02 s step.
        count = 0;
        changed = true;
    }

    void FixedUpdate()
    {
        if (count > 60) {
            if (changed) {
                VSFConfig.SetConfig("BlinkSmoothing", slider.value);
                changed = false;
            }
            return;
        }
        count++;
    }
}
