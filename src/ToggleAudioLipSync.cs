/*
 * Switches audio lip sync on the VRM driver from a saved toggle and shows or hides the controls
 * that depend on it. SettingInit first initializes the hybrid lip sync toggle, because
 * UpdateRelated reads that toggle's state. It then applies "AudioLipSync" when it is "1" or "0".
 * Any other value leaves both the toggle and the driver as they were.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleAudioLipSync : MonoBehaviour, ISettingInit
{
    public OpenSeeVRMDriver openSeeVRMDriver;
    public ToggleHybridLipSync toggleHybridLipSync;
    public GameObject[] related;
    public GameObject[] unrelated;
    public Toggle toggle;
    private bool settingInitDone = false;
    private bool ready = false;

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

        toggleHybridLipSync.SettingInit();

        toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener((a) =>
        {
            OnClick();
        });

        string audioLipSync = VSFConfig.GetConfig("AudioLipSync", "");
        if (audioLipSync == "1")
        {
            toggle.isOn = true;
            openSeeVRMDriver.lipSync = true;
        }
        else if (audioLipSync == "0")
        {
            toggle.isOn = false;
            openSeeVRMDriver.lipSync = false;
        }

        // Until this is set, UpdateRelated returns at once, so an OnClick raised by setting
        // toggle.isOn above only saves the value and updates the driver.
        ready = true;
        UpdateRelated();
    }

    public void OnClick()
    {
        VSFConfig.SetConfig("AudioLipSync", toggle.isOn);
        openSeeVRMDriver.lipSync = toggle.isOn;
        UpdateRelated();
    }

    public void UpdateRelated()
    {
        if (!ready)
        {
            return;
        }

        toggleHybridLipSync.gameObject.SetActive(toggle.isOn);
        foreach(GameObject g in related)
        {
            g.SetActive(toggle.isOn);
        }

        foreach(GameObject g in unrelated)
        {
            // Example: with lip sync on and hybrid off, these objects are hidden; turning hybrid
            // on shows them again.
            g.SetActive(!toggle.isOn || toggleHybridLipSync.toggle.isOn);
        }
    }
}
