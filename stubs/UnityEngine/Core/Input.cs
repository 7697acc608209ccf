// Stand-in for the engine's Input: keyboard, mouse buttons, pointer and scroll, fed by the console.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly Queue<List<Action>> pending = new Queue<List<Action>>();
        static Vector2 scroll;

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get { return scroll; } }
        /// <summary>
        /// Always empty here, while Unity returns the characters typed during the frame.
        /// </summary>
        public static string inputString { get { return ""; } }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetKey(string name) { return GetKey(Parse(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(Parse(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(Parse(name)); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        static KeyCode Parse(string name)
        {
            if (name.Length == 1) name = name.ToUpperInvariant();
            // A name is matched to a KeyCode member with spaces dropped and case ignored, and an
            // unmatched name gives None and so false; Unity uses its own key names, such as "up"
            // or "left ctrl", which find nothing here, and it throws an ArgumentException for an
            // unknown name.
            return Enum.TryParse(name.Replace(" ", ""), true, out KeyCode k) ? k : KeyCode.None;
        }

        public static event Action<KeyCode, bool> KeyChanged;

        static void Press(KeyCode key) { if (held.Add(key)) { down.Add(key); KeyChanged?.Invoke(key, true); } }
        static void Lift(KeyCode key) { if (held.Remove(key)) { up.Add(key); KeyChanged?.Invoke(key, false); } }

        static void Later(int frame, Action action)
        {
            var list = new List<List<Action>>(pending);
            while (list.Count <= frame) list.Add(new List<Action>());
            list[frame].Add(action);
            pending.Clear();
            foreach (var l in list) pending.Enqueue(l);
        }

        /// <summary>Console: a key pressed in the next frame and released in the one after.</summary>
        public static void QueueKey(KeyCode key) { Later(0, () => Press(key)); Later(1, () => Lift(key)); }
        public static void QueueHold(KeyCode key) { Later(0, () => Press(key)); }
        public static void QueueRelease(KeyCode key) { Later(0, () => Lift(key)); }
        public static void QueueMouseButton(int button, bool isDown) { Later(0, () => { if (isDown) Press(KeyCode.Mouse0 + button); else Lift(KeyCode.Mouse0 + button); }); }
        public static void QueueScroll(float dy) { Later(0, () => scroll = new Vector2(0, dy)); }
        public static void SetMousePosition(Vector3 position) { mousePosition = position; }

        internal static void BeginFrame()
        {
            if (pending.Count == 0) return;
            foreach (var a in pending.Dequeue()) a();
        }
        internal static void EndFrame() { down.Clear(); up.Clear(); scroll = Vector2.zero; }
        internal static void Reset() { held.Clear(); EndFrame(); pending.Clear(); mousePosition = Vector3.zero; KeyChanged = null; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }
}
