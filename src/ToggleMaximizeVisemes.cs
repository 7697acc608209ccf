/*
 * Ties the face driver's maximizeLipSync flag to a toggle saved as "MaximizeLipSync", which is on
 * by default.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0618

public class ToggleMaximizeVisemes : MonoBehaviour, ISettingInit
{
    public OpenSeeVRMDriver openSeeVRMDriver = null;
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
        // This is attached before isOn is set, so a loaded value that differs from the toggle's
        // state triggers OnClick and saves. Otherwise the assignment after the if applies the
        // value without saving.
        toggle.onValueChanged.AddListener(delegate {
            OnClick();
        });

        if (VSFConfig.GetConfig("MaximizeLipSync", "1") == "1")
        {
            toggle.isOn = true;
        }
        else
        {
            toggle.isOn = false;
        }
        openSeeVRMDriver.maximizeLipSync = toggle.isOn;
    }

    public void OnClick()
    {
        openSeeVRMDriver.maximizeLipSync = toggle.isOn;
        VSFConfig.SetConfig("MaximizeLipSync", toggle.isOn);
    }
}
