/*
 * Controls the VRM driver's viseme smoothing with a slider saved under "VisemeSmoothing". The
 * default comes from the driver when one is linked. A parsed saved value replaces it after a range
 * check. Slider changes reach the driver immediately, and saving is delayed in FixedUpdate until
 * more than 60 fixed steps pass without a further change.
 */
using UnityEngine;
using UnityEngine.UI;

public class VisemeSmoothingAdjust : MonoBehaviour, ISettingInit, IDefaultableFloat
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
            defaultValue = openSeeVRMDriver.visemeSmoothing;
            slider.value = defaultValue;
        }
        string value = VSFConfig.GetConfig("VisemeSmoothing", "");

        float parsedValue;
        if (openSeeVRMDriver != null && value != "" && Utility.ParseFloat(value, out parsedValue))
        {
            // Values outside 0..1 are not clamped to the nearest edge but replaced with 0.75: a
            // saved 1.2 and a saved -0.1 both load as 0.75.
            if (parsedValue > 1f)
            {
                parsedValue = 0.75f;
            }

            if (parsedValue < 0.0f)
            {
                parsedValue = 0.75f;
            }

            slider.value = parsedValue;
            openSeeVRMDriver.visemeSmoothing = parsedValue;
        }
    }

    private void OnChange()
    {
        if (openSeeVRMDriver == null)
        {
            return;
        }

        openSeeVRMDriver.visemeSmoothing = slider.value;
        count = 0;
        changed = true;
    }

    private void FixedUpdate()
    {
        if (count > 60)
        {
            if (changed)
            {
                VSFConfig.SetConfig("VisemeSmoothing", slider.value);
                changed = false;
            }
        }
        else
        {
            count += 1;
        }
    }
}
