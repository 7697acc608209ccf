/*
 * Drives the VRIK spine stiffness of the loaded avatar from a slider saved as "NeckStiffness".
 * SettingInit seeds the slider with 0.2, or with the saved value clamped to 0..5. It then calls
 * OnChange itself, so the stiffness is applied and queued for saving even when the slider value
 * did not move. ApplyChanges is public and reads only the slider, so calling it again reapplies
 * the current setting to whatever avatarLoader.vrik is at that moment.
 */
using UnityEngine;
using UnityEngine.UI;

public class NeckStiffnessAdjust : MonoBehaviour, IAvatarProperty, ISettingInit, IDefaultableFloat
{
    public AvatarLoader avatarLoader;
    private Slider slider;
    private int count = 0;
    private bool changed = false;
    private bool settingInitDone = false;
    private float defaultValue;
    public float GetDefault()
    {
        return defaultValue;
    }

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

        slider = GetComponent<Slider>();
        slider.onValueChanged.AddListener((a) =>
        {
            OnChange();
        });

        defaultValue = 0.2f;
        slider.value = defaultValue;
        string value = VSFConfig.GetConfig("NeckStiffness", "");

        float parsedValue;
        if (value != "" && Utility.ParseFloat(value, out parsedValue))
        {
            if (parsedValue > 5.0f)
            {
                parsedValue = 5.0f;
            }

            if (parsedValue < 0.0f)
            {
                parsedValue = 0.0f;
            }

            slider.value = parsedValue;
        }
        OnChange();
    }

    public void ApplyChanges()
    {
        // Both stiffnesses scale with the slider: 0.2 gives bodyRotStiffness 0.02 and
        // neckStiffness 0.04, and 5 gives 0.5 and 1.0.
        avatarLoader.vrik.solver.spine.bodyRotStiffness = 0.1f * slider.value;
        avatarLoader.vrik.solver.spine.neckStiffness = 0.2f * slider.value;
    }

    private void OnChange()
    {
        ApplyChanges();
        count = 0;
        changed = true;
    }

    private void FixedUpdate()
    {
        if (count > 60)
        {
            if (changed)
            {
                VSFConfig.SetConfig("NeckStiffness", slider.value);
                changed = false;
            }
        }
        else
        {
            count += 1;
        }
    }
}
