using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Global hotkeys, watched through GetAsyncKeyState. A hotkey is a Windows virtual-key code; its
/// packed form (as stored under Hotkey&lt;trigger&gt;) adds 0x100 for Shift, 0x200 for Ctrl and 0x400
/// for Alt. Modifiers must match exactly. A press triggers the expression in the driver, unless it
/// was registered with trigger false (its owner watches the key itself).
/// </summary>
public class HotkeyManager : MonoBehaviour
{
    public OpenSeeVRMDriver openSeeVRMDriver;

    [DllImport("user32.dll")]
    static extern ushort GetAsyncKeyState(int vKey);

    class Hotkey
    {
        public OpenSeeVRMDriver.OpenSeeVRMExpression expression;
        public int key;
        public bool shift, ctrl, alt, trigger;
    }

    readonly List<Hotkey> hotkeys = new List<Hotkey>();
    // Mouse buttons, the modifiers themselves and the Windows keys can not be hotkeys.
    static readonly HashSet<int> badKeys = new HashSet<int> { 0x01, 0x02, 0x04, 0x05, 0x06, 0x10, 0x11, 0x12, 0x5B, 0x5C, 0xA0, 0xA1, 0xA2, 0xA3, 0xA4, 0xA5 };

    public static bool IsDown(int key)
    {
        return (GetAsyncKeyState(key) & 0x8000) != 0;
    }

    public void Clear()
    {
        hotkeys.Clear();
        foreach (IHotkeySelfRegistrant registrant in Glitchers.FindInterfaces.Find<IHotkeySelfRegistrant>())
            registrant.HotkeyNotifyClear();
    }

    /// <summary>A key code or packed hotkey that can be used: a key from 1 to 255 that is no mouse button or modifier, and no other bits than the modifiers'.</summary>
    public bool IsGoodKey(int key)
    {
        return key > 0 && key < 0x800 && !badKeys.Contains(key & 0xFF) && (key & 0xFF) != 0;
    }

    public static int ToHotkey(int key, bool shift, bool ctrl, bool alt)
    {
        return key | (shift ? 0x100 : 0) | (ctrl ? 0x200 : 0) | (alt ? 0x400 : 0);
    }

    public void FromHotkey(int packed, out int key, out bool shift, out bool ctrl, out bool alt)
    {
        key = packed & 0xFF;
        shift = (packed & 0x100) != 0;
        ctrl = (packed & 0x200) != 0;
        alt = (packed & 0x400) != 0;
    }

    /// <summary>Replaces the expression's hotkey; a key that is not good only removes it.</summary>
    public void Register(OpenSeeVRMDriver.OpenSeeVRMExpression expression, int key, bool shift, bool ctrl, bool alt, bool trigger = true)
    {
        hotkeys.RemoveAll(h => h.expression == expression);
        if (IsGoodKey(key) && key < 0x100)
            hotkeys.Add(new Hotkey { expression = expression, key = key, shift = shift, ctrl = ctrl, alt = alt, trigger = trigger });
    }

    void Update()
    {
        if (openSeeVRMDriver == null || !openSeeVRMDriver.hotkeys)
            return;
        bool shift = IsDown(0x10), ctrl = IsDown(0x11), alt = IsDown(0x12);
        foreach (Hotkey hotkey in hotkeys.ToArray())
        {
            if (!hotkey.trigger)
                continue;
            bool pressed = IsDown(hotkey.key) && shift == hotkey.shift && ctrl == hotkey.ctrl && alt == hotkey.alt;
            if (pressed && !hotkey.expression.triggered)
                openSeeVRMDriver.TriggerExpression(hotkey.expression);
            hotkey.expression.triggered = pressed;
        }
    }
}
