/*
 * Sets the program's anti-aliasing from a toggle and a quality dropdown, saving both, unless the
 * MadGoat SSAA component is enabled. SettingInit migrates an older "AntiAliasQuality" entry and
 * loads the level and the on/off state. It applies them once before attaching listeners. It then
 * enables SSAA and zeroes Unity's anti-aliasing when "ForceSSAA" is "1", and otherwise disables
 * SSAA. ApplyChanges is the single path for both dropdown and toggle changes.
 */
using MadGoat.SSAA;
using UnityEngine;
using UnityEngine.UI;

public class ToggleAntiAlias : MonoBehaviour, ISettingInit
{
    public MadGoatSSAA madGoatSSAA;
    public GameObject warning;
    public Toggle toggle;
    public Dropdown dropdown;
    /// <summary>
    /// Maps the dropdown index to the QualitySettings.antiAliasing value: index 0 gives 16 and
    /// index 3 gives 2.
    /// </summary>
    readonly int[] qualityMap = new[] { 16, 8, 4, 2 };
    private bool settingInitDone = false;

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

        dropdown.value = 0;

        string stored = VSFConfig.GetConfig("AntiAliasQuality", "-1");
        // The old key is cleared to "-1", so on later runs the migration check below is skipped.
        VSFConfig.SetConfig("AntiAliasQuality", "-1");
        int parsed;
        string defaultLevel = "0";
        if (stored != "-1" && stored != "" && int.TryParse(stored, out parsed))
        {
            if (parsed >= 1 && parsed < 5)
            {
                // Old values 1 to 4 map to levels 0 to 3: a stored "2" becomes a default level of
                // "1", which is used only when no AntiAliasQualityLevel is saved.
                defaultLevel = (parsed - 1).ToString();
            }
        }
        stored = VSFConfig.GetConfig("AntiAliasQualityLevel", defaultLevel);
        if (stored != "" && int.TryParse(stored, out parsed))
        {
            if (parsed >= 0 && parsed < 4)
            {
                dropdown.value = parsed;
            }
            else
            {
                // An out-of-range saved level is reset to 0 in the config, and the dropdown stays
                // at 0.
                VSFConfig.SetConfig("AntiAliasQualityLevel", "0");
            }
        }

        if (VSFConfig.GetConfig("AntiAlias", "1") == "1")
        {
            toggle.isOn = true;
        }
        else
        {
            toggle.isOn = false;
        }

        ApplyChanges();

        toggle.onValueChanged.AddListener((a) =>
        {
            OnClick(this);
        });

        dropdown.onValueChanged.AddListener((a) =>
        {
            OnChange();
        });

        // Admittedly this could be confusing.
        // The checkbox itself won't be changed, even when the program is forcing SSAA.
        if (VSFConfig.GetConfig("ForceSSAA", "0") == "1")
        {
            QualitySettings.antiAliasing = 0;
            madGoatSSAA.enabled = true;
        }
        else
        {
            madGoatSSAA.enabled = false;
        }
    }

    public void OnChange()
    {
        ApplyChanges();
    }

    static void OnClick(ToggleAntiAlias toggleAntiAlias)
    {
        toggleAntiAlias.ApplyChanges();
    }

    public void ApplyChanges()
    {
        if (dropdown.value >= 0 && dropdown.value < 5)
        {
            VSFConfig.SetConfig("AntiAliasQualityLevel", dropdown.value);
        }

        // When SSAA is on, only the level is saved; the AntiAlias setting, Unity's anti-aliasing
        // and the warning all keep their current state.
        if (madGoatSSAA.enabled)
        {
            // Do not overwrite the config, and do not disable SSAA nor Unity AA.
            return;
        }

        if (toggle.isOn)
        {
            VSFConfig.SetConfig("AntiAlias", "1");
            if (dropdown.value >= 0 && dropdown.value < 4)
			{
                QualitySettings.antiAliasing = qualityMap[dropdown.value];
            }
            madGoatSSAA.enabled = false;
        }
        else
        {
            VSFConfig.SetConfig("AntiAlias", "0");
            QualitySettings.antiAliasing = 0;
            madGoatSSAA.enabled = false;
        }

        warning.SetActive(madGoatSSAA.enabled);
    }
}
