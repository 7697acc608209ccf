/*
 * Drives the animator float "ArmAngle" from a slider, loading a stored angle clamped to -90..90
 * and saving edits after a pause. SettingInit runs once, whether first reached from Start or from
 * ApplyChanges. Every slider change goes through OnChange to ApplyChanges, and FixedUpdate later
 * writes the value back.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArmAngleAdjust : MonoBehaviour, IAvatarProperty, ISettingInit, IDefaultableFloat
{
    public AvatarLoader avatarLoader;
    private Slider slider;
    private int count;
    private bool changed;
    private bool settingInitDone = false;
    private bool tpose = false;
    private float defaultValue;

    public float GetDefault() => defaultValue;

    void Start()
    {
        SettingInit();
    }

    public void SettingInit()
    {
        if (settingInitDone)
            return;
        settingInitDone = true;

        slider = GetComponent<Slider>();
        // Added before the assignments below, so each change of value fires OnChange.
        slider.onValueChanged.AddListener(a => OnChange());
        defaultValue = 77;
        slider.value = defaultValue;
        string value = VSFConfig.GetConfig("ArmAngle", "");
        if (value != "")
        {
            float angle;
            if (Utility.ParseFloat(value, out angle))
            {
                if (angle > 90)
                    angle = 90;
                if (angle < -90)
                    angle = -90;
                slider.value = angle;
            }
        }
        // Applies the value even if no assignment changed it and so no event fired.
        OnChange();
    }

    public void ApplyChanges(Animator animator)
    {
        SettingInit();
        if (tpose)
            animator.SetFloat("ArmAngle", 0.5f);
        else
            animator.SetFloat("ArmAngle", (slider.value + 90) / 180.001f);
    }

    public void ApplyChanges()
    {
        ApplyChanges(avatarLoader.avatarAnimator);
    }

    public void SetTPose(bool tpose)
    {
        this.tpose = tpose;
        ApplyChanges();
    }

    private void OnChange()
    {
        ApplyChanges();
        count = 0;
        changed = true;
    }

    private void FixedUpdate()
    {
        // Saves on the first fixed step after count exceeds 60, so a burst of edits produces one
        // write.
        if (count > 60)
        {
            if (changed)
            {
                VSFConfig.SetConfig("ArmAngle", slider.value);
                changed = false;
            }
        }
        else
        {
            count++;
        }
    }
}
