/*
 * Sets the main camera's focal length from a slider and scales the mouse camera by the ratio to a
 * fixed base value. The value loads with 85 as fallback, and an out-of-range stored value is
 * reset. Edits apply at once and are saved after a pause.
 */
using UnityEngine;
using UnityEngine.UI;

public class FocalLengthAdjust : MonoBehaviour, ISettingInit, IDefaultableFloat
{
    public MouseCamera mouseCamera;
    public Camera mainCamera;
    private Slider slider;
    private int count;
    private bool changed;
    private bool settingInitDone = false;
    private float baseValue = 45.67093f;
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
        defaultValue = 85;
        slider.value = defaultValue;
        // Registered after the default is set, so only a differing stored value fires OnChange.
        slider.onValueChanged.AddListener(a => OnChange());
        string initialValue = VSFConfig.GetConfig("FocalLength", defaultValue.ToString());
        if (initialValue != "")
        {
            float focalLength;
            if (Utility.ParseFloat(initialValue, out focalLength))
            {
                // Accepts 5..900. Outside that range the stored text is replaced with "85", and
                // the slider stays at 85.
                if (focalLength >= 5 && focalLength <= 900)
                    slider.value = focalLength;
                else
                    VSFConfig.SetConfig("FocalLength", defaultValue.ToString());
            }
        }
        UpdateFocalLength();
    }

    public void UpdateFocalLength()
    {
        if (!settingInitDone)
            SettingInit();
        mainCamera.focalLength = slider.value;
        // The factor is the value over baseValue, so 85 gives about 1.86.
        mouseCamera.ApplyFactor(slider.value / baseValue);
    }

    private void OnChange()
    {
        count = 0;
        changed = true;
        UpdateFocalLength();
    }

    private void FixedUpdate()
    {
        if (count > 60)
        {
            if (changed)
            {
                VSFConfig.SetConfig("FocalLength", slider.value);
                changed = false;
            }
        }
        else
        {
            count += 1;
        }
    }
}
