/*
 * Chooses between the Original and Enhanced lip sync providers from a toggle stored as
 * "OldLipSyncProvider", where "1" selects Original. A provider change re-initializes lip sync only
 * while the driver's lipSync is on.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0618

public class ToggleLipSyncProvider: MonoBehaviour, ISettingInit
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
        // This is attached before isOn is set, so if loading changes the toggle, OnClick also runs
        // and writes "1" or "0" back.
        toggle.onValueChanged.AddListener(delegate {
            OnClick();
        });

        if (VSFConfig.GetConfig("OldLipSyncProvider", "") == "1")
        {
            toggle.isOn = true;
            openSeeVRMDriver.provider = OVRLipSync.ContextProviders.Original;
            // At load, only the Original branch re-initializes lip sync; the Enhanced branch just
            // sets the provider.
            if (openSeeVRMDriver.lipSync)
            {
                openSeeVRMDriver.InitializeLipSync();
            }
        } else
        {
            toggle.isOn = false;
            openSeeVRMDriver.provider = OVRLipSync.ContextProviders.Enhanced;
        }
    }

    public void OnClick()
    {
        if (toggle.isOn)
        {
            VSFConfig.SetConfig("OldLipSyncProvider", "1");
            openSeeVRMDriver.provider = OVRLipSync.ContextProviders.Original;
        } else
        {
            VSFConfig.SetConfig("OldLipSyncProvider", "0");
            openSeeVRMDriver.provider = OVRLipSync.ContextProviders.Enhanced;
        }

        if (openSeeVRMDriver.lipSync)
        {
            openSeeVRMDriver.InitializeLipSync();
        }
    }
}
