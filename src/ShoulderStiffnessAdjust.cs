/*
 * Maps a saved "ShoulderStiffness" slider onto the shoulder weights of both VRIK arms of the
 * loaded avatar. SettingInit starts from 0 and loads the saved value clamped to 0..1. It then
 * calls OnChange directly, so the weights are set and a save is queued even if the slider did not
 * move. Later slider changes reapply the weights and restart the save delay. FixedUpdate writes
 * the value once more than 60 fixed steps pass without a change.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShoulderStiffnessAdjust : MonoBehaviour, IAvatarProperty, ISettingInit, IDefaultableFloat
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

        defaultValue = 0.0f;
        slider.value = defaultValue;
        string value = VSFConfig.GetConfig("ShoulderStiffness", "");

        float parsedValue;
        if (value != "" && Utility.ParseFloat(value, out parsedValue))
        {
            if (parsedValue > 1.0f)
            {
                parsedValue = 1.0f;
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
        // Stiffness is the inverse of the weight: a slider of 0.25 gives 0.75 for rotation and
        // twist on both arms, and a slider of 1 gives weight 0.
        float weight = 1.0f - slider.value;
        avatarLoader.vrik.solver.leftArm.shoulderRotationWeight = weight;
        avatarLoader.vrik.solver.leftArm.shoulderTwistWeight = weight;
        avatarLoader.vrik.solver.rightArm.shoulderRotationWeight = weight;
        avatarLoader.vrik.solver.rightArm.shoulderTwistWeight = weight;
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
                VSFConfig.SetConfig("ShoulderStiffness", slider.value);
                changed = false;
            }
        }
        else
        {
            count += 1;
        }
    }
}
