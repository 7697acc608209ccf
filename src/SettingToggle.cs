/*
 * Binds a UI Toggle to a setting stored as "1" for on, and saves it on every change. The starting
 * default can be borrowed from another setting.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingToggle : MonoBehaviour, ISettingInit
{
    public string settingName;
    public bool defaultValue;
    public string defaultFromSetting = "";
    Toggle toggle;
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
        string fallback = "";
        if (defaultValue) fallback = "1";
        // The default is borrowed only when this setting reads back as the "uninitialized"
        // placeholder and the other setting does not, so an existing value for this setting wins.
        if (defaultFromSetting != "" && VSFConfig.GetConfig(settingName, "uninitialized") == "uninitialized" && VSFConfig.GetConfig(defaultFromSetting, "uninitialized") != "uninitialized")
        {
            fallback = VSFConfig.GetConfig(defaultFromSetting, fallback);
        }
        if (VSFConfig.GetConfig(settingName, fallback) == "1")
        {
            toggle.SetValue(true);
        } else
        {
            toggle.SetValue(false);
        }
        // This fires before OnClick is attached, so loading notifies other listeners without
        // writing the value back.
        toggle.onValueChanged.Invoke(toggle.isOn);
        toggle.onValueChanged.AddListener(delegate {
            OnClick();
        });
    }

    public void OnClick()
    {
        VSFConfig.SetConfig(settingName, toggle.isOn);
    }
}
