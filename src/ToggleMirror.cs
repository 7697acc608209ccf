/*
 * Uses a button, not a toggle, to flip motion mirroring, and keeps the state in the IK target's
 * mirrorMotion. Each flip copies the state to the hand controller, notifies the Leap Motion setup
 * and the offset sliders, and colors the button green when on and white when off. Only clicks save
 * "Mirror".
 */
using UnityEngine;
using UnityEngine.UI;
using OpenSee;

#pragma warning disable 0618

public class ToggleMirror : MonoBehaviour, ISettingInit
{
    public OpenSeeIKTarget openSeeIKTarget = null;
    public FinalIKOrionLeapHandController handController = null;
    public LeapMotionSetup leapMotionSetup = null;
    public OffsetSliders offsetSliders = null;
    Button btn;
    bool settingInitDone;

    void Start()
    {
        SettingInit();
    }

    public void SettingInit()
    {
        if (settingInitDone) return;
        settingInitDone = true;

        btn = GetComponent<Button>();
        btn.onClick.AddListener(OnClick);

        if (VSFConfig.GetConfig("Mirror", "") == "1")
        {
            openSeeIKTarget.mirrorMotion = true;
            GetComponent<Image>().color = Color.green;
        } else
        {
            openSeeIKTarget.mirrorMotion = false;
            GetComponent<Image>().color = Color.white;
        }
        // The hand controller and the notifications follow the IK target in the same order on load
        // and on click.
        handController.applyMirror = openSeeIKTarget.mirrorMotion;
        leapMotionSetup.NotifyChange();
        offsetSliders.NotifyMirror(openSeeIKTarget.mirrorMotion);
    }

    void OnClick()
    {
        // This negates the current state instead of reading a control, so each click alternates
        // between on and off.
        openSeeIKTarget.mirrorMotion = !openSeeIKTarget.mirrorMotion;
        handController.applyMirror = openSeeIKTarget.mirrorMotion;
        leapMotionSetup.NotifyChange();

        if (openSeeIKTarget.mirrorMotion)
        {
            GetComponent<Image>().color = Color.green;
        }
        else
        {
            GetComponent<Image>().color = Color.white;
        }

        VSFConfig.SetConfig("Mirror", openSeeIKTarget.mirrorMotion);

        offsetSliders.NotifyMirror(openSeeIKTarget.mirrorMotion);
    }
}
