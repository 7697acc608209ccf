/*
 * Turns virtual camera export on or off: the toggle drives the related objects, the alpha dilate
 * export flag and the alpha dilate toggle's capture. A second keep-enabled toggle only persists
 * "KeepVirtualCamEnabled", which decides whether the camera starts on. Switching the camera off
 * also clears that setting.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0618

public class ToggleVirtualCam: MonoBehaviour, ISettingInit
{
    public AlphaDilateCommandBuffer alphaDilate;
    public ToggleAlphaDilate toggleAlphaDilate;
    public Toggle keepEnabled;
    public GameObject[] related;
    Toggle toggle;
    ToggleResizableWindow toggleResizable;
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
        toggle.onValueChanged.AddListener(delegate
        {
            OnClick();
        });

        // This uses the toggle's state from before the setting is loaded; the OnClick at the end
        // sets the objects again.
        foreach (var r in related)
        {
            r.SetActive(toggle.isOn);
        }

        keepEnabled.onValueChanged.AddListener(delegate {
            OnKeepEnabledClick();
        });

        if (VSFConfig.GetConfig("KeepVirtualCamEnabled", "") == "1"){
            keepEnabled.isOn = true;
            // The camera starts on only when keep-enabled was saved as "1".
            toggle.isOn = true;
        } else
        {
            keepEnabled.isOn = false;
            toggle.isOn = false;
        }
        OnClick();
    }

    public void OnKeepEnabledClick()
    {
        VSFConfig.SetConfig("KeepVirtualCamEnabled", keepEnabled.isOn);
    }

    public void OnClick()
    {
        foreach (var r in related)
        {
            r.SetActive(toggle.isOn);
        }
        alphaDilate.export = toggle.isOn;
        toggleAlphaDilate.doCapture = toggle.isOn;
        toggleAlphaDilate.Refresh();
        if (!toggle.isOn)
        {
            VSFConfig.SetConfig("KeepVirtualCamEnabled", "0");
            // If keep-enabled was checked, unchecking it also fires OnKeepEnabledClick, which
            // saves the setting a second time.
            keepEnabled.isOn = false;
        }
    }
}
