/*
 * Keeps the capture component's lowLatency flag in step with a toggle saved as "CameraLowLatency",
 * which defaults to on.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleLowLatency: MonoBehaviour, ISettingInit
{
    public UnityCapture unityCapture = null;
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

        toggle.isOn = false;
        if (VSFConfig.GetConfig("CameraLowLatency", "1") == "1")
        {
            toggle.isOn = true;
        }
        else
        {
            toggle.isOn = false;
        }
        // This is applied directly because setting isOn fires the listener only on a change; it
        // also saves the loaded value.
        ApplyChanges();
    }

    void OnClick()
    {
        ApplyChanges();
    }

    public void ApplyChanges()
    {
        unityCapture.lowLatency = toggle.isOn;
        VSFConfig.SetConfig("CameraLowLatency", toggle.isOn);
    }
}
