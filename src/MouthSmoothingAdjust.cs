/*
 * Binds a UI slider directly to the VRM driver's mouthSmoothing value and saves it under
 * "MouthSmoothing". SettingInit runs once, whether from Start or from an earlier outside call. It
 * seeds the slider from the driver, then from the saved value clamped to 0..1. Slider changes
 * reach the driver immediately, while saving waits in FixedUpdate until more than 60 fixed steps
 * have passed since the last change.
 */
using UnityEngine;
using UnityEngine.UI;

public class MouthSmoothingAdjust : MonoBehaviour, ISettingInit, IDefaultableFloat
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
        // The listener is added before the slider is seeded, so each seeding assignment that
        // changes the value also runs OnChange and queues a save.
        slider.onValueChanged.AddListener((a) =>
        {
            OnChange();
        });

        defaultValue = openSeeVRMDriver.mouthSmoothing;
        slider.value = defaultValue;
        string value = VSFConfig.GetConfig("MouthSmoothing", "");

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
            openSeeVRMDriver.mouthSmoothing = parsedValue;
        }
    }

    private void OnChange()
    {
        if (openSeeVRMDriver == null)
        {
            return;
        }

        openSeeVRMDriver.mouthSmoothing = slider.value;
        count = 0;
        changed = true;
    }

    private void FixedUpdate()
    {
        if (count > 60)
        {
            if (changed)
            {
                VSFConfig.SetConfig("MouthSmoothing", slider.value);
                changed = false;
            }
        }
        else
        {
            count += 1;
        }
    }
}
