/*
 * Binds a UI Slider to a float setting. SettingInit loads the stored value into the slider,
 * clamped to the slider's range. After that, each change starts a countdown in FixedUpdate, which
 * saves the value once the slider has stayed still. The settingInitDone guard lets other code call
 * SettingInit early without it running again from Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingSlider : MonoBehaviour, ISettingInit, IDefaultableFloat
{
    public string settingName;
    public float defaultValue;
    Slider slider;
    bool settingInitDone;
    int count = 0;
    bool changed = false;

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
        if (settingInitDone) return;
        settingInitDone = true;

        slider = GetComponent<Slider>();
        string stored = VSFConfig.GetConfig(settingName, defaultValue.ToString());
        float parsed;
        if(stored != "" && float.TryParse(stored, out parsed))
        {
            // Out-of-range values are pulled into range, so a stored 1.5 on a 0–1 slider becomes
            // 1.
            slider.SetValue(Mathf.Clamp(parsed, slider.minValue, slider.maxValue));
        }
        else
        {
            slider.SetValue(Mathf.Clamp(defaultValue, slider.minValue, slider.maxValue));
        }
        // This is invoked before OnChange is attached, so other listeners see the loaded value but
        // loading does not start a save.
        slider.onValueChanged.Invoke(slider.value);
        slider.onValueChanged.AddListener(delegate {
            OnChange();
        });
    }

    public void OnChange()
    {
        count = 0;
        changed = true;
    }

    private void FixedUpdate()
    {
        if (changed)
        {
            // Every change resets count, so the save happens on the 62nd fixed step after the last
            // change (about 1.2 s at a 0.02 s step), once per burst of dragging.
            if (count > 60)
            {
                VSFConfig.SetConfig(settingName, slider.value);
                changed = false;
            }
            else
            {
                count++;
            }
        }
    }
}
