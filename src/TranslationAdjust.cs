/*
 * Sets the IK target's translation scale to the slider value times a factor that SetIFMMode
 * switches between 1 and 2. The "TranslationScale" config key holds the unscaled slider value, so
 * a saved value reads back the same in either mode. Changes apply immediately and are saved after
 * the FixedUpdate delay.
 */
using UnityEngine;
using UnityEngine.UI;

public class TranslationAdjust : MonoBehaviour, ISettingInit, IDefaultableFloat
{
    public OpenSee.OpenSeeIKTarget openSeeIKTarget;
    private Slider slider;
    private int count = 0;
    private bool changed = false;
    private bool settingInitDone = false;
    private float defaultValue;
    private float factor = 1f;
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

        defaultValue = openSeeIKTarget.translationScale;
        slider.value = defaultValue;
        string value = VSFConfig.GetConfig("TranslationScale", "");

        float parsedValue;
        if (value != "" && Utility.ParseFloat(value, out parsedValue))
        {
            slider.value = parsedValue;
            // Example: a saved 0.5 with the factor at 2 gives a translation scale of 1.0.
            openSeeIKTarget.translationScale = parsedValue * factor;
        }
    }

    private void OnChange()
    {
        if (openSeeIKTarget == null)
        {
            return;
        }

        openSeeIKTarget.translationScale = slider.value * factor;
        count = 0;
        changed = true;
    }

    public void SetIFMMode(bool ifmMode)
    {
        // The new factor reaches the IK target only at the next OnChange; this method does not
        // reapply it.
        if (ifmMode)
        {
            factor = 2f;
        }
        else
        {
            factor = 1f;
        }
    }

    private void FixedUpdate()
    {
        if (count > 60)
        {
            if (changed)
            {
                VSFConfig.SetConfig("TranslationScale", slider.value);
                changed = false;
            }
        }
        else
        {
            count += 1;
        }
    }
}
