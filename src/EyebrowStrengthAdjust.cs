/*
 * Mirrors a slider into the driver's eyebrow strength, stored under the key "TrackEyebrows". It
 * loads the value at init and saves it after a pause.
 */
using UnityEngine;
using UnityEngine.UI;

public class EyebrowStrengthAdjust : MonoBehaviour, ISettingInit, IDefaultableFloat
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
        // The default comes from the driver, so init needs openSeeVRMDriver assigned.
        defaultValue = openSeeVRMDriver.eyebrowStrength;
        slider.value = defaultValue;
        string value = VSFConfig.GetConfig("TrackEyebrows", "");
        if (value != "")
        {
            float eyebrowStrength;
            // Unparsable stored text is ignored, leaving the driver's own value.
            if (Utility.ParseFloat(value, out eyebrowStrength))
            {
                slider.value = eyebrowStrength;
                // Set directly as well, since an unchanged slider value fires no OnChange.
                openSeeVRMDriver.eyebrowStrength = eyebrowStrength;
            }
        }
    }

    private void OnChange()
    {
        if (openSeeVRMDriver == null)
            return;
        openSeeVRMDriver.eyebrowStrength = slider.value;
        count = 0;
        changed = true;
    }

    private void FixedUpdate()
    {
        // A burst of slider moves produces one write once 60 fixed steps have passed quietly.
        if (count > 60)
        {
            if (changed)
            {
                VSFConfig.SetConfig("TrackEyebrows", slider.value);
                changed = false;
            }
        }
        else
        {
            count++;
        }
    }
}
