/*
 * Drives the face driver's look-down compensation from a toggle and a two-entry dropdown, and
 * saves both when either changes. The smooth auto-blink control is shown only when compensation is
 * on and the dropdown is not on entry 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleLookDownCompensation: MonoBehaviour, ISettingInit
{
    public OpenSeeVRMDriver openSeeVRMDriver = null;
    public Dropdown dropdown;
    public GameObject smoothAutoBlink;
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
        string compensationValue = VSFConfig.GetConfig("BlinkLookDownCompensation", "1");
        string typeValue = VSFConfig.GetConfig("LookDownCompensationType", "0");

        toggle.isOn = false;
        if (compensationValue == "1")
        {
            toggle.isOn = true;
        }
        if(typeValue == "0")
        {
            dropdown.value = 0;
        } else
        {
            // Any stored type other than "0" selects entry 1.
            dropdown.value = 1;
        }

        // The listeners are added after the loaded values are assigned, so loading fires no
        // OnClick; the explicit call below applies and saves once.
        toggle.onValueChanged.AddListener(delegate {
            OnClick();
        });

        dropdown.onValueChanged.AddListener(delegate
        {
            OnClick();
        });

        OnClick();
    }

    void OnEnable()
    {
        // Reapplies and saves the current control state each time the object is enabled.
        OnClick();
    }

    public void OnClick()
    {
        VSFConfig.SetConfig("BlinkLookDownCompensation", toggle.isOn);
        VSFConfig.SetConfig("LookDownCompensationType", dropdown.value);
        openSeeVRMDriver.lookDownCompensation = toggle.isOn;
        // For example, the toggle on with entry 1 enables auto blink and shows smoothAutoBlink,
        // while entry 0 hides it.
        openSeeVRMDriver.autoBlinkLookingDown = dropdown.value != 0;
        smoothAutoBlink.SetActive(toggle.isOn && dropdown.value != 0);
    }
}
