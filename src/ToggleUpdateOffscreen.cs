/*
 * Inverts a toggle into the avatar loader's offscreen update flag. With the toggle on,
 * updateOffscreen is false, and "UpdateOffscreen" stores the flag rather than the toggle.
 */
using UnityEngine;
using UnityEngine.UI;
using VRM;

public class ToggleUpdateOffscreen: MonoBehaviour, IAvatarProperty, ISettingInit
{
    public AvatarLoader avatarLoader;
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
        // For example, a stored "0" turns the toggle on, while the default "1" leaves it off and
        // offscreen updates on.
        if (VSFConfig.GetConfig("UpdateOffscreen", "1") == "0")
        {
            toggle.isOn = true;
        }
        else
        {
            toggle.isOn = false;
        }

        // This is called directly so the loader is set even when isOn did not change and the
        // listener did not fire.
        ApplyChanges();
    }

    void OnClick()
    {
        ApplyChanges();
    }

    public void ApplyChanges()
    {
        avatarLoader.updateOffscreen = !toggle.isOn;
        avatarLoader.SetUpdateOffscreen();
        VSFConfig.SetConfig("UpdateOffscreen", !toggle.isOn);
    }
}
