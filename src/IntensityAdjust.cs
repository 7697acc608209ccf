/*
 * Controls, through one slider, either a light's intensity or, with no light assigned, the scene's
 * ambient intensity. The config key and fallback switch to match. The stored value is applied at
 * init, and edits go to the light or to the color wheel control, with a delayed save.
 */
using UnityEngine;
using UnityEngine.UI;

public class IntensityAdjust : MonoBehaviour, ISettingInit, IDefaultableFloat
{
    private string valueName = "Intensity";
    private string defaultValue = "0.975";

    public Light mainLight;
    public ColorWheelControl colorWheelControl;
    public Slider slider;
    private int count;
    private bool changed;
    private bool settingInitDone = false;

    /// <summary>
    /// Set outside this script; init forces the light or ambient intensity to it before loading.
    /// </summary>
    public float defaultValueF;

    public float GetDefault() => defaultValueF;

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
        if (mainLight != null)
        {
            mainLight.intensity = defaultValueF;
            slider.value = mainLight.intensity;
        }
        else
        {
            RenderSettings.ambientIntensity = defaultValueF;
            slider.value = RenderSettings.ambientIntensity;
            valueName = "AmbientIntensity";
            // The fallback becomes the ambient intensity just set, in the slider's string form.
            defaultValue = slider.value.ToString();
        }
        string value = VSFConfig.GetConfig(valueName, defaultValue);
        if (value != "")
        {
            float intensity;
            if (Utility.ParseFloat(value, out intensity))
            {
                // In the ambient case only the slider is set here; if the value differs, OnChange
                // passes it on through colorWheelControl.
                slider.value = intensity;
                if (mainLight != null)
                    mainLight.intensity = intensity;
            }
        }
    }

    private void OnChange()
    {
        if (mainLight != null)
            mainLight.intensity = slider.value;
        else
            colorWheelControl.UpdateIntensity();
        count = 0;
        changed = true;
    }

    private void FixedUpdate()
    {
        if (count > 60)
        {
            if (changed)
            {
                VSFConfig.SetConfig(valueName, slider.value);
                // Refreshes the color wheel on save in both the light and ambient cases.
                colorWheelControl.UpdateIntensity();
                changed = false;
            }
        }
        else
        {
            count++;
        }
    }
}
