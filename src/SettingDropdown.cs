/*
 * Loads an integer setting into a dropdown by name and notifies existing listeners once with it.
 * It then saves each later selection under the same name.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingDropdown : MonoBehaviour, ISettingInit
{
    public string settingName;
    public int defaultValue;
    private Dropdown dropdown;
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

        dropdown = GetComponent<Dropdown>();
        string dropdownValue = VSFConfig.GetConfig(settingName, defaultValue.ToString());
        int value = defaultValue;
        if (dropdownValue != "")
        {
            // Unparsable or empty stored text falls back to defaultValue.
            if (int.TryParse(dropdownValue, out value))
            {
                dropdown.SetValue(value);
            }
            else
            {
                dropdown.SetValue(defaultValue);
            }
        }
        else
        {
            dropdown.SetValue(defaultValue);
        }
        // Invoked by hand before the save listener is added, so other listeners apply the loaded
        // value without it being written back.
        dropdown.onValueChanged.Invoke(dropdown.value);
        dropdown.onValueChanged.AddListener(a => OnClick());
    }

    public void OnClick()
    {
        VSFConfig.SetConfig(settingName, dropdown.value);
    }
}
