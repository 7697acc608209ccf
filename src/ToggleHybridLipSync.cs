/*
 * Binds a UI toggle to the driver's hybrid lip-sync flag, which is on when no value is saved. Each
 * change saves the flag and calls UpdateRelated on the audio lip-sync toggle.
 */
using UnityEngine.UI;
using UnityEngine;

[DefaultExecutionOrder(10)]
public class ToggleHybridLipSync : MonoBehaviour, ISettingInit
{
    public OpenSeeVRMDriver openSeeVRMDriver;
    public ToggleAudioLipSync toggleAudioLipSync;
    public Toggle toggle;
    private bool settingInitDone = false;

    // Start is called before the first frame update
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
        toggle = GetComponent<Toggle>();
        // The listener is attached before the restored value is set, so a change here runs
        // OnClick, including UpdateRelated, during set-up.
        toggle.onValueChanged.AddListener((a) => { OnClick(); });
        string hybridLipSync = VSFConfig.GetConfig("HybridLipSync", "1");
        // Any saved value other than "1" counts as off.
        if (hybridLipSync == "1")
        {
            toggle.isOn = true;
        }
        else
        {
            toggle.isOn = false;
        }
        openSeeVRMDriver.hybridLipSync = toggle.isOn;
    }

    public void OnClick()
    {
        openSeeVRMDriver.hybridLipSync = toggle.isOn;
        VSFConfig.SetConfig("HybridLipSync", toggle.isOn);
        toggleAudioLipSync.UpdateRelated();
    }
}
