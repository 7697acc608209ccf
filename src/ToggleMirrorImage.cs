/*
 * Mirrors the output image from a toggle saved as "MirrorImage", which is off by default. The
 * toggle sets the alpha dilate buffer's mirror flag, reapplies it, and copies it to every listed
 * mouse camera.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0618

public class ToggleMirrorImage: MonoBehaviour, ISettingInit
{
    public AlphaDilateCommandBuffer alphaDilate = null;
    public Toggle toggle;
    public MouseCamera[] mouseCameras;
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
        if (VSFConfig.GetConfig("MirrorImage", "") == "1")
        {
            toggle.isOn = true;
        }
        else
        {
            toggle.isOn = false;
        }
        // This is applied directly because setting isOn fires the listener only on a change; it
        // also writes the loaded value back.
        ApplyChanges();
    }

    void OnClick()
    {
        ApplyChanges();
    }

    public void ApplyChanges()
    {
        alphaDilate.mirror = toggle.isOn;
        alphaDilate.ApplyMirrorSetting();
        // An empty camera array simply skips this loop.
        foreach (var m in mouseCameras)
        {
            m.mirror = toggle.isOn;
        }
        VSFConfig.SetConfig("MirrorImage", toggle.isOn);
    }
}
