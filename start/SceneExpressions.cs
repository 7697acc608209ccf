/*
 * Forwards key changes to a native key-state function and builds the expression settings. It adds
 * the hotkey manager and the accumulation toggle, creates a rows container, then gives
 * ExpressionSetup that container with a row template and calls SetupExpressions with the
 * character. ExpressionRow builds the template once under an inactive Prefabs object, and every
 * control on it points at the row's ExpressionName. VirtualKey converts engine key codes to
 * Windows virtual-key codes, and NameRows renames the rows every frame.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using OpenSee;

namespace Start
{
    public static partial class SceneBuilder
    {
        [DllImport("user32.dll")]
        static extern void StandIn_SetKeyState(int vk, int down);

        /// <summary>The hotkey manager, the blendshape accumulation toggle, the expression setup with its row prefab, and the expressions of the default character.</summary>
        static void BuildExpressions(Transform canvas)
        {
            StandIn_SetKeyState(-1, 0);
            // Each change from Input.KeyChanged is passed on with its virtual-key code and 1 for
            // down or 0 for up; keys VirtualKey does not map arrive as 256.
            Input.KeyChanged += (key, down) => StandIn_SetKeyState(VirtualKey(key), down ? 1 : 0);
            var driver = PlayerConsole.Find("Driver").GetComponent<OpenSeeVRMDriver>();
            var detector = PlayerConsole.Find("OpenSeeExpression").GetComponent<OpenSeeExpression>();
            driver.openSeeExpression = detector;
            var manager = new GameObject("HotkeyManager", typeof(HotkeyManager)).GetComponent<HotkeyManager>();
            manager.openSeeVRMDriver = driver;

            // The toggle starts on without notify, so the listener added next is not called for
            // the initial state.
            var accumulation = Toggle(canvas.Find("Settings/Expressions"), "StandardAccumulation", "Add up shared blendshapes", true);
            accumulation.onValueChanged.AddListener(accumulation.gameObject.AddComponent<ToggleBlendShapeAccumulation>().SetStandardAccumulation);
            var rows = UI("Rows", canvas.Find("Settings/Expressions"), typeof(VerticalLayoutGroup), typeof(AdjustVerticalLayoutSize), typeof(NameRows));
            var setup = new GameObject("ExpressionSetup", typeof(ExpressionSetup)).GetComponent<ExpressionSetup>();
            setup.openSeeVRMDriver = driver;
            setup.hotkeyManager = manager;
            setup.configContainer = rows.transform;
            setup.configPrefab = ExpressionRow(detector);
            setup.SetupExpressions(PlayerConsole.Find("Character"));
        }

        static GameObject ExpressionRow(OpenSeeExpression detector)
        {
            var prefabs = PlayerConsole.Find("Prefabs") ?? new GameObject("Prefabs");
            // With the Prefabs parent inactive, the template row is inactive in the hierarchy, and
            // its components get no Update or LateUpdate calls; an existing Prefabs object is
            // deactivated too.
            prefabs.SetActive(false);
            var row = UI("Expression", prefabs.transform, typeof(ExpressionName), typeof(HorizontalLayoutGroup));
            var t = row.transform;
            var name = Label(t, "Name", "").gameObject.AddComponent<SetExpressionName>();
            name.expressionName = row.GetComponent<ExpressionName>();
            name.textField = name.GetComponent<Text>();
            Toggle(t, "Blink", "Blink").gameObject.AddComponent<ToggleBlink>().expressionName = name.expressionName;
            Toggle(t, "Mouth", "Mouth").gameObject.AddComponent<ToggleMouth>().expressionName = name.expressionName;
            Toggle(t, "Eyebrow", "Eyebrows").gameObject.AddComponent<ToggleEyebrow>().expressionName = name.expressionName;
            // allowSwitchOff lets both choices in a group be off. targetValue is true for the
            // first choice, so Additive and Toggle get true while Replace and Hold get false.
            foreach (var (group, a, b) in new[] { ("Blending", "Additive", "Replace"), ("Mode", "Toggle", "Hold") })
            {
                var toggleGroup = UI(group, t, typeof(ToggleGroup)).GetComponent<ToggleGroup>();
                toggleGroup.allowSwitchOff = true;
                foreach (var choice in new[] { a, b })
                {
                    var toggle = Toggle(toggleGroup.transform, choice, choice);
                    toggle.group = toggleGroup;
                    if (group == "Blending")
                    {
                        var additive = toggle.gameObject.AddComponent<ToggleAdditive>();
                        (additive.expressionName, additive.targetValue, additive.toggleGroup) = (name.expressionName, choice == a, toggleGroup);
                    }
                    else
                    {
                        var isToggle = toggle.gameObject.AddComponent<ToggleIsToggle>();
                        (isToggle.expressionName, isToggle.targetValue, isToggle.toggleGroup) = (name.expressionName, choice == a, toggleGroup);
                    }
                }
            }
            Slider(t, "Transition", 0f, 1000f, 120f, true).gameObject.AddComponent<TransitionAdjust>().expressionName = name.expressionName;
            var hotkey = Button(t, "Hotkey", "").gameObject.AddComponent<HotkeyAssigner>();
            hotkey.expressionName = name.expressionName;
            // Relies on the child named Text that Button creates.
            hotkey.label = hotkey.transform.Find("Text").GetComponent<Text>();
            var record = Toggle(t, "Record", "Record").gameObject.AddComponent<RecordExpression>();
            (record.expressionName, record.openSeeExpression) = (name.expressionName, detector);
            // Record and Clear each carry a TagCalibration, and both share the detector.
            record.gameObject.AddComponent<TagCalibration>();
            var clear = Button(t, "Clear", "Clear").gameObject.AddComponent<ClearRecording>();
            (clear.expressionName, clear.openSeeExpression) = (name.expressionName, detector);
            clear.gameObject.AddComponent<TagCalibration>();
            return row;
        }

        /// <summary>Names each expression row after its trigger, so that the console can address it, as a user finds a row by its label.</summary>
        class NameRows : MonoBehaviour
        {
            void Update()
            {
                // Running every frame also renames rows added later. Every child of Rows must
                // carry an ExpressionName, or GetComponent returns null and this line throws.
                foreach (Transform row in transform)
                    row.name = row.GetComponent<ExpressionName>().expression;
            }
        }

        /// <summary>The Windows virtual-key code of a key, for the GetAsyncKeyState stand-in; 256 for keys it leaves out.</summary>
        static int VirtualKey(KeyCode key)
        {
            // These ranges assume each group is consecutive in KeyCode: C maps to 0x41 + 2 = 0x43,
            // and F3 to 0x70 + 2 = 0x72.
            if (key >= KeyCode.A && key <= KeyCode.Z) return 0x41 + (key - KeyCode.A);
            if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) return 0x30 + (key - KeyCode.Alpha0);
            if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9) return 0x60 + (key - KeyCode.Keypad0);
            if (key >= KeyCode.F1 && key <= KeyCode.F15) return 0x70 + (key - KeyCode.F1);
            switch (key)
            {
                // Left and right variants fold into one generic code, so the receiving side cannot
                // tell them apart.
                case KeyCode.LeftShift: case KeyCode.RightShift: return 0x10;
                case KeyCode.LeftControl: case KeyCode.RightControl: return 0x11;
                case KeyCode.LeftAlt: case KeyCode.RightAlt: case KeyCode.AltGr: return 0x12;
                case KeyCode.Backspace: return 0x08;
                case KeyCode.Tab: return 0x09;
                case KeyCode.Return: return 0x0D;
                case KeyCode.Escape: return 0x1B;
                case KeyCode.Space: return 0x20;
                case KeyCode.LeftArrow: return 0x25;
                case KeyCode.UpArrow: return 0x26;
                case KeyCode.RightArrow: return 0x27;
                case KeyCode.DownArrow: return 0x28;
                case KeyCode.Delete: return 0x2E;
            }
            // 256 is one past the largest one-byte code, so it cannot match a real key.
            return 256;
        }
    }
}
