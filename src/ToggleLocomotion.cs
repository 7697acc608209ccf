/*
 * Mirrors a toggle into the avatar loader's locomotion flag. On every change it applies the flag
 * through SetLocomotion and saves it as "Locomotion".
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleLocomotion: MonoBehaviour, ISettingInit
{
    public AvatarLoader avatarLoader = null;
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
            OnClick(this);
        });

        toggle.isOn = false;
        if (VSFConfig.GetConfig("Locomotion", "") == "1")
        {
            toggle.isOn = true;
        }
        else
        {
            toggle.isOn = false;
        }

        // This is called directly because setting isOn fires the listener only when the value
        // actually changes.
        ApplyChanges();
    }

    static void OnClick(ToggleLocomotion toggleLocomotion)
    {
        toggleLocomotion.ApplyChanges();
    }

    public void ApplyChanges()
    {
        avatarLoader.locomotion = toggle.isOn;
        avatarLoader.SetLocomotion();
        // This also runs at load, so the value is written back even when nothing changed.
        VSFConfig.SetConfig("Locomotion", toggle.isOn);
    }
}
