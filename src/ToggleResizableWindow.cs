/*
 * Links a toggle saved as "ResizableWindow", which is on by default, to the resolution fixer's
 * resizable setting.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleResizableWindow: MonoBehaviour, ISettingInit
{
    public ResolutionFixer resolutionFixer = null;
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
            OnClick();
        });

        // No direct ApplyChanges follows, so SetResizable runs at load only when setting isOn here
        // changes the toggle and fires OnClick.
        if (VSFConfig.GetConfig("ResizableWindow", "1") == "1")
        {
            toggle.isOn = true;
        }
        else
        {
            toggle.isOn = false;
        }
    }

    public void ApplyChanges()
    {
        resolutionFixer.SetResizable(toggle.isOn);
        VSFConfig.SetConfig("ResizableWindow", toggle.isOn);
    }

    public void OnClick()
    {
        ApplyChanges();
    }
}
