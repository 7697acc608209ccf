/*
 * Holds a fixed list of 15 hotkey-only actions: Leap Motion tracking, lip sync, position reset and
 * 12 camera presets. SettingInit restores each hotkey from config and registers them with the
 * hotkey manager. FixedUpdate polls the keyboard each fixed step and runs the matching action once
 * per press. The button toggles hand tracking, saves it under TrackLeapMotion and turns green when
 * tracking is on. GetExpression and HotkeyNotifyClear call SettingInit first, so they also work
 * before Start.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine.UI;
using UnityEngine;

[DefaultExecutionOrder(10)]
public class ToggleLeapMotion : MonoBehaviour, ISettingInit, IExpressionHolder, IHotkeySelfRegistrant
{
    public FinalIKOrionLeapHandController handController;
    public OpenSeeVRMDriver openSeeVRMDriver;
    public OpenSee.OpenSeeIKTarget openSeeIKTarget;
    public WatchKeys watchKeys;
    public ToggleAudioLipSync toggleAudioLipSync;
    public ToggleCloseCamera toggleCloseCamera;
    public Button btn;
    public HotkeyManager hotkeyManager;

    /// <summary>
    /// Built once in SettingInit; its trigger strings are what FixedUpdate's switch matches, so
    /// renaming one silently disconnects its action.
    /// </summary>
    private OpenSeeVRMDriver.OpenSeeVRMExpression[] expressions;

    private bool settingInitDone = false;

    /// <summary>
    /// Win32 call that reads a key's state even when the window has no focus; bit 0x8000 is set
    /// while the key is held.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    private static extern UInt16 GetAsyncKeyState(Int32 vKey);

    // Start is called before the first frame update
    void Start()
    {
        SettingInit();
    }

    /// <summary>
    /// Linear search by trigger name; returns null when none matches. Calls SettingInit first so
    /// the list exists even when asked before Start.
    /// </summary>
    public OpenSeeVRMDriver.OpenSeeVRMExpression GetExpression(string trigger)
    {
        SettingInit();
        foreach (OpenSeeVRMDriver.OpenSeeVRMExpression expression in expressions)
        {
            if (expression.trigger == trigger)
            {
                return expression;

            }
        }
        return null;
    }

    public void HotkeyNotifyClear()
    {
        SettingInit();
        foreach (OpenSeeVRMDriver.OpenSeeVRMExpression expression in expressions)
        {
            // A hotkey of -1 means none, so that entry is not registered.
            if (expression.hotkey >= 0)
            {
                hotkeyManager.Register(expression, expression.hotkey, expression.shiftKey, expression.ctrlKey, expression.altKey, false);
            }
        }
    }

    public void SettingInit()
    {
        if (settingInitDone)
        {
            return;
        }
        settingInitDone = true;
        // Entries start with these constructor values; saved config below may replace each hotkey.
        expressions = new OpenSeeVRMDriver.OpenSeeVRMExpression[] {
            new OpenSeeVRMDriver.OpenSeeVRMExpression("Track_Leap_Motion", "Track_Leap_Motion", true, 0, 0, 0, false, false, 118, true, true, false, false, 0, 0),
            new OpenSeeVRMDriver.OpenSeeVRMExpression("Toggle_Lip_Sync", "Toggle_Lip_Sync", true, 0, 0, 0, false, false, -1, false, false, false, false, 0, 0),
            new OpenSeeVRMDriver.OpenSeeVRMExpression("Reset_Position", "Reset_Position", true, 0, 0, 0, false, false, -1, false, false, false, false, 0, 0),
            new OpenSeeVRMDriver.OpenSeeVRMExpression("Default_Cam", "Default_Cam", true, 0, 0, 0, false, false, -1, false, false, false, false, 0, 0),
            new OpenSeeVRMDriver.OpenSeeVRMExpression("Closer_Cam", "Closer_Cam", true, 0, 0, 0, false, false, -1, false, false, false, false, 0, 0),
            new OpenSeeVRMDriver.OpenSeeVRMExpression("Custom_Cam_1", "Custom_Cam_1", true, 0, 0, 0, false, false, -1, false, false, false, false, 0, 0),
            new OpenSeeVRMDriver.OpenSeeVRMExpression("Custom_Cam_2", "Custom_Cam_2", true, 0, 0, 0, false, false, -1, false, false, false, false, 0, 0),
            new OpenSeeVRMDriver.OpenSeeVRMExpression("Custom_Cam_3", "Custom_Cam_3", true, 0, 0, 0, false, false, -1, false, false, false, false, 0, 0),
            new OpenSeeVRMDriver.OpenSeeVRMExpression("Custom_Cam_4", "Custom_Cam_4", true, 0, 0, 0, false, false, -1, false, false, false, false, 0, 0),
            new OpenSeeVRMDriver.OpenSeeVRMExpression("Custom_Cam_5", "Custom_Cam_5", true, 0, 0, 0, false, false, -1, false, false, false, false, 0, 0),
            new OpenSeeVRMDriver.OpenSeeVRMExpression("Custom_Cam_6", "Custom_Cam_6", true, 0, 0, 0, false, false, -1, false, false, false, false, 0, 0),
            new OpenSeeVRMDriver.OpenSeeVRMExpression("Custom_Cam_7", "Custom_Cam_7", true, 0, 0, 0, false, false, -1, false, false, false, false, 0, 0),
            new OpenSeeVRMDriver.OpenSeeVRMExpression("Custom_Cam_8", "Custom_Cam_8", true, 0, 0, 0, false, false, -1, false, false, false, false, 0, 0),
            new OpenSeeVRMDriver.OpenSeeVRMExpression("Custom_Cam_9", "Custom_Cam_9", true, 0, 0, 0, false, false, -1, false, false, false, false, 0, 0),
            new OpenSeeVRMDriver.OpenSeeVRMExpression("Custom_Cam_10", "Custom_Cam_10", true, 0, 0, 0, false, false, -1, false, false, false, false, 0, 0)
        };
        foreach (OpenSeeVRMDriver.OpenSeeVRMExpression expression in expressions)
        {
            string conf = VSFConfig.GetConfig("Hotkey" + expression.trigger, "");
            int value;
            // An empty or non-numeric value keeps the constructed key. A negative one clears it to
            // -1. A non-negative one is used only if IsGoodKey accepts it, and FromHotkey then
            // splits it into the key and the Shift, Ctrl and Alt flags.
            if (conf != "" && int.TryParse(conf, out value))
            {
                if (value < 0)
                {
                    expression.hotkey = -1;
                }
                else if (hotkeyManager.IsGoodKey(value))
                {
                    hotkeyManager.FromHotkey(value, out expression.hotkey, out expression.shiftKey, out expression.ctrlKey, out expression.altKey);
                }
            }
        }
        // Registration runs after config is applied, so the manager receives the restored keys.
        HotkeyNotifyClear();
        btn.onClick.AddListener(OnClick);
        // Tracking is on when no value is saved.
        if (VSFConfig.GetConfig("TrackLeapMotion", "1") == "1")
        {
            handController.track = true;
            btn.gameObject.GetComponent<Image>().color = Color.green;
        }
        else
        {
            handController.track = false;
            btn.gameObject.GetComponent<Image>().color = Color.white;
        }
    }

    void OnClick()
    {
        // The button and the Track_Leap_Motion hotkey both come here, and each flips the current
        // state.
        handController.track = !handController.track;
        if (handController.track)
        {
            VSFConfig.SetConfig("TrackLeapMotion", "1");
            btn.gameObject.GetComponent<Image>().color = Color.green;
        }
        else
        {
            VSFConfig.SetConfig("TrackLeapMotion", "0");
            btn.gameObject.GetComponent<Image>().color = Color.white;
        }
    }

    void FixedUpdate()
    {
        // Nothing is polled while the driver's hotkeys flag is off.
        if (!openSeeVRMDriver.hotkeys)
        {
            return;
        }
        // Virtual-key codes 0x10, 0x11 and 0x12 are Shift, Ctrl and Alt. Modifiers must match
        // exactly, so a hotkey set without Shift does not fire while Shift is held.
        bool shift = (GetAsyncKeyState(0x10) & 0x8000) != 0;
        bool ctrl = (GetAsyncKeyState(0x11) & 0x8000) != 0;
        bool alt = (GetAsyncKeyState(0x12) & 0x8000) != 0;
        foreach (OpenSeeVRMDriver.OpenSeeVRMExpression expression in expressions)
        {
            // Keys outside 0 to 255 are never polled.
            if (expression.hotkey >= 0 && expression.hotkey < 256 && (GetAsyncKeyState(expression.hotkey) & 0x8000) != 0 && shift == expression.shiftKey && ctrl == expression.ctrlKey && alt == expression.altKey)
            {
                // triggered stays set while the combination is held, so an action runs once per
                // press instead of every fixed step. The else branch clears it as soon as the key
                // or a modifier stops matching.
                if (!expression.triggered)
                {
                    switch (expression.trigger)
                    {
                        case "Track_Leap_Motion":
                            OnClick();
                            break;
                        case "Toggle_Lip_Sync":
                            // The toggle is flipped first and OnClick is then called directly, so
                            // the handler sees the new value.
                            toggleAudioLipSync.toggle.isOn = !toggleAudioLipSync.toggle.isOn;
                            toggleAudioLipSync.OnClick();
                            break;
                        case "Reset_Position":
                            // Only raises flags on the IK target and watchKeys; no reset happens
                            // in this method.
                            openSeeIKTarget.calibrate = true;
                            watchKeys.resetSkeleton = true;
                            break;
                        case "Default_Cam":
                            // Dropdown indices 0 and 1 are the default and closer cameras, and 2
                            // to 11 are the ten custom slots. ApplyChanges is called explicitly
                            // after SetValue and also saves the index.
                            toggleCloseCamera.dropdown.SetValue(0);
                            toggleCloseCamera.ApplyChanges();
                            break;
                        case "Closer_Cam":
                            toggleCloseCamera.dropdown.SetValue(1);
                            toggleCloseCamera.ApplyChanges();
                            break;
                        case "Custom_Cam_1":
                            // Custom_Cam_N maps to index N+1, which ApplyChanges loads as custom
                            // slot N-1; e.g. Custom_Cam_1 gives index 2 and slot 0.
                            toggleCloseCamera.dropdown.SetValue(2);
                            toggleCloseCamera.ApplyChanges();
                            break;
                        case "Custom_Cam_2":
                            toggleCloseCamera.dropdown.SetValue(3);
                            toggleCloseCamera.ApplyChanges();
                            break;
                        case "Custom_Cam_3":
                            toggleCloseCamera.dropdown.SetValue(4);
                            toggleCloseCamera.ApplyChanges();
                            break;
                        case "Custom_Cam_4":
                            toggleCloseCamera.dropdown.SetValue(5);
                            toggleCloseCamera.ApplyChanges();
                            break;
                        case "Custom_Cam_5":
                            toggleCloseCamera.dropdown.SetValue(6);
                            toggleCloseCamera.ApplyChanges();
                            break;
                        case "Custom_Cam_6":
                            toggleCloseCamera.dropdown.SetValue(7);
                            toggleCloseCamera.ApplyChanges();
                            break;
                        case "Custom_Cam_7":
                            toggleCloseCamera.dropdown.SetValue(8);
                            toggleCloseCamera.ApplyChanges();
                            break;
                        case "Custom_Cam_8":
                            toggleCloseCamera.dropdown.SetValue(9);
                            toggleCloseCamera.ApplyChanges();
                            break;
                        case "Custom_Cam_9":
                            toggleCloseCamera.dropdown.SetValue(10);
                            toggleCloseCamera.ApplyChanges();
                            break;
                        case "Custom_Cam_10":
                            toggleCloseCamera.dropdown.SetValue(11);
                            toggleCloseCamera.ApplyChanges();
                            break;
                    }
                }
                expression.triggered = true;
            }
            else
            {
                expression.triggered = false;
            }
        }
    }
}
