/*
 * Each toggle stands for one vSync count. At init it turns on only if the stored count matches its
 * own, and turning it on saves and applies that count.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetVSync : MonoBehaviour, ISettingInit
{
    public int vsyncValue;
    public Toggle toggle;

    private bool settingInitDone = false;

    void Start()
    {
        SettingInit();
    }

    public void SettingInit()
    {
        if (settingInitDone)
            return;
        settingInitDone = true;

        toggle = GetComponent<Toggle>();
        // Added before isOn is set, so switching on at init also saves the value again.
        toggle.onValueChanged.AddListener(a => OnChange());
        string vsync = VSFConfig.GetConfig("VSync", "0");
        if (vsync != "")
        {
            int value;
            if (int.TryParse(vsync, out value))
            {
                if (value == vsyncValue)
                {
                    toggle.isOn = true;
                    QualitySettings.vSyncCount = vsyncValue;
                }
                else
                {
                    toggle.isOn = false;
                }
            }
            else
            {
                toggle.isOn = false;
            }
        }
        else
        {
            toggle.isOn = false;
        }
    }

    public void OnChange()
    {
        // Switching off neither saves nor changes vSync.
        if (toggle.isOn)
        {
            VSFConfig.SetConfig("VSync", vsyncValue);
            QualitySettings.vSyncCount = vsyncValue;
        }
    }
}
