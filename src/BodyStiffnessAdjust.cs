/*
 * Maps a slider onto the spine solver's maximum root angle on the avatar's vrik. It loads a stored
 * value clamped to 0..180 and saves edits after a pause.
 */
using UnityEngine;
using UnityEngine.UI;

public class BodyStiffnessAdjust : MonoBehaviour, IAvatarProperty, ISettingInit, IDefaultableFloat
{
    public AvatarLoader avatarLoader;
    private Slider slider;
    private int count;
    private bool changed;
    private bool settingInitDone = false;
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
        // Registered before the value is set, so loading already applies it through OnChange.
        slider.onValueChanged.AddListener(a => OnChange());
        defaultValue = 120;
        slider.value = defaultValue;
        string value = VSFConfig.GetConfig("BodyStiffness", "");
        if (value != "")
        {
            float angle;
            if (Utility.ParseFloat(value, out angle))
            {
                if (angle > 180)
                    angle = 180;
                if (angle < 0)
                    angle = 0;
                slider.value = angle;
            }
        }
        // Covers the case where the loaded value equals the default and no event fired.
        OnChange();
    }

    public void ApplyChanges()
    {
        // Needs avatarLoader.vrik to exist whenever this runs.
        avatarLoader.vrik.solver.spine.maxRootAngle = slider.value;
    }

    private void OnChange()
    {
        ApplyChanges();
        count = 0;
        changed = true;
    }

    private void FixedUpdate()
    {
        // Writes once after more than 60 fixed steps without a change, because OnChange resets the
        // count.
        if (count > 60)
        {
            if (changed)
            {
                VSFConfig.SetConfig("BodyStiffness", slider.value);
                changed = false;
            }
        }
        else
        {
            count++;
        }
    }
}
