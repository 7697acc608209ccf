/*
 * Switches the main light between soft shadows and none from a toggle saved as "Shadows", which is
 * off by default.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleShadows: MonoBehaviour, ISettingInit
{
    public Light mainLight;
    public Toggle toggle;
    bool settingInitDone;

    void Start()
    {
        SettingInit();
    }

    public void SettingInit()
    {
        if (settingInitDone) return;
        settingInitDone = true;

        toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(delegate {
            OnClick(this);
        });

        if (VSFConfig.GetConfig("Shadows", "0") == "1")
        {
            toggle.isOn = true;
        }
        else
        {
            toggle.isOn = false;
        }
        // This is called directly because setting isOn fires the listener only on a change, so the
        // light matches the toggle after load.
        ApplyChanges();
    }

    static void OnClick(ToggleShadows toggleShadows)
    {
        toggleShadows.ApplyChanges();
    }

    public void ApplyChanges()
    {
        // The value is saved before the light is changed, including at load.
        VSFConfig.SetConfig("Shadows", toggle.isOn);
        if (toggle.isOn)
        {
            mainLight.shadows = LightShadows.Soft;
        }
        else
        {
            mainLight.shadows = LightShadows.None;
        }
    }
}
