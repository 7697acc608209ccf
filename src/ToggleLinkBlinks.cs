/*
 * Manages two linked blink options for the face driver: linked blinks and smart wink. SettingInit
 * picks config key prefixes and defaults from the tracker options, then loads both toggles.
 * ApplyConfig turns their combination into the driver's allowWinking and linkBlinks flags and
 * locks the toggle that the other blocks. Each click saves its own toggle and reruns ApplyConfig.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleLinkBlinks : MonoBehaviour, ISettingInit
{
    public OpenSeeVRMDriver openSeeVRMDriver = null;
    public SwitchTrackerOptions trackerOptions;
    public Toggle toggle;
    public Toggle smartWink;
    string prefix = "";
    string swPrefix = "";
    string defaultValue = "1";
    bool settingInitDone;

    private void Start()
    {
        SettingInit();
    }

    public void SettingInit()
    {
        if (settingInitDone) return;
        settingInitDone = true;

        // With modelValue 4 or network tracking, linked blinks defaults to off and is keyed
        // "WinkEnabledModelLinkBlinks" or "NetworkTrackingLinkBlinks", and smart wink is shown.
        // Otherwise the key is "LinkBlinks" and the default is on.
        if (trackerOptions.modelValue == 4 || trackerOptions.networkTracking)
        {
            prefix = "WinkEnabledModel";
            if (trackerOptions.networkTracking)
            {
                prefix = "NetworkTracking";
                swPrefix = "NetworkTracking";
            }
            defaultValue = "0";
            smartWink.gameObject.SetActive(true);
        }

        // This is attached before isOn is set, so a loaded value that differs from the toggle's
        // state fires OnClick, which saves the value back and runs ApplyConfig.
        toggle.onValueChanged.AddListener(delegate {
            OnClick();
        });

        string linkBlinksValue = VSFConfig.GetConfig(prefix + "LinkBlinks", defaultValue);
        if(linkBlinksValue == "1")
        {
            toggle.isOn = true;
        } else
        {
            toggle.isOn = false;
        }
        openSeeVRMDriver.linkBlinks = toggle.isOn;

        if (trackerOptions.modelValue == 4 || trackerOptions.networkTracking)
        {
            smartWink.onValueChanged.AddListener(delegate {
                OnClickSmartWink();
            });

            // Smart wink defaults to on. Its key is "NetworkTrackingSmartWink" under network
            // tracking and "SmartWink" otherwise.
            string smartWinkValue = VSFConfig.GetConfig(swPrefix + "SmartWink", "1");
            if (smartWinkValue == "1")
            {
                smartWink.isOn = true;
            }
            else
            {
                smartWink.isOn = false;
            }
            openSeeVRMDriver.allowWinking = smartWink.isOn;
        }

        ApplyConfig();
        // In the smart-wink case this runs OnClickSmartWink, which saves smart wink and applies
        // the configuration once more.
        smartWink.onValueChanged.Invoke(smartWink.isOn);
    }

    void ApplyConfig()
    {
        // Smart wink is cleared first where it is not offered, since nothing re-enters here then.
        if (!(trackerOptions.modelValue == 4 || trackerOptions.networkTracking))
        {
            smartWink.isOn = false;
        }

        // Computed before linked blinks is corrected below, so these use its value as clicked.
        openSeeVRMDriver.allowWinking = smartWink.isOn && !toggle.isOn;
        openSeeVRMDriver.linkBlinks = smartWink.isOn || toggle.isOn;

        if (smartWink.isOn && toggle.isOn)
        {
            // Turning linked blinks off here fires OnClick, which saves it and reenters
            // ApplyConfig. With both options on, that inner pass ends with allowWinking true and
            // linkBlinks true.
            toggle.isOn = false;
        }

        // Whichever option is on makes the other non-interactive.
        toggle.interactable = !smartWink.isOn;
        smartWink.interactable = !toggle.isOn;
    }

    public void OnClickSmartWink()
    {
        if (trackerOptions.modelValue == 4 || trackerOptions.networkTracking)
        {
            VSFConfig.SetConfig(swPrefix + "SmartWink", smartWink.isOn);
        }
        ApplyConfig();
    }

    public void OnClick()
    {
        VSFConfig.SetConfig(prefix + "LinkBlinks", toggle.isOn);
        ApplyConfig();
    }
}
