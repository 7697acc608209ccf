/*
 * Registers askOnConsole with native code, so prompts are answered through PlayerConsole.Ask and
 * returned as UTF-8 in COM task memory. It then creates the expression detector and a calibration
 * panel. There, Save as, Load and Reset share one SaveCurrent component and the Save button, which
 * starts non-interactable. A QuitCheck object carries the ResolutionFixer shared by the
 * resizable-window toggle and the resolution switcher. Vsync toggles, a frame-rate cap, multimedia
 * priority toggles and a profiler logger follow.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using OpenSee;

namespace Start
{
    public static partial class SceneBuilder
    {
        /// <summary>
        /// The prompt arrives as a UTF-8 C string and is marshalled to a managed string; the answer
        /// goes back as a raw pointer.
        /// </summary>
        delegate IntPtr AskHandler([MarshalAs(UnmanagedType.LPUTF8Str)] string prompt);
        [DllImport("user32.dll")]
        static extern void StandIn_SetMessageBoxHandler(AskHandler handler);
        // Kept here so that the collector leaves the delegate that native code calls.
        static readonly AskHandler askOnConsole = prompt => Marshal.StringToCoTaskMemUTF8(PlayerConsole.Ask(prompt) ?? "");

        /// <summary>The expression detector and its calibration panel, the quit check, factory reset,
        /// window and frame-rate settings, multimedia priority and the profiler capture.</summary>
        static void BuildSystem(Transform canvas)
        {
            StandIn_SetMessageBoxHandler(askOnConsole);

            var detector = new GameObject("OpenSeeExpression", typeof(OpenSeeExpression)).GetComponent<OpenSeeExpression>();
            // PlayerConsole.Find("OpenSee") has to return an object that carries the OpenSee
            // component.
            detector.openSee = PlayerConsole.Find("OpenSee").GetComponent<OpenSee.OpenSee>();

            var panel = UI("Calibration", canvas.Find("Settings/Expressions"), typeof(VerticalLayoutGroup), typeof(AdjustVerticalLayoutSize)).transform;
            var train = Button(panel, "Train", "Train").gameObject.AddComponent<Calibrate>();
            train.openSeeExpression = detector;
            train.accuracy = Label(panel, "Accuracy", "");
            var save = Button(panel, "Save", "Save");
            // The Save button starts disabled, and Save as, Load and Reset each receive it along
            // with the shared SaveCurrent.
            save.interactable = false;
            var saveCurrent = save.gameObject.AddComponent<SaveCurrent>();
            saveCurrent.openSeeExpression = detector;
            var saveAs = Button(panel, "SaveAs", "Save as").gameObject.AddComponent<SaveSelected>();
            saveAs.openSeeExpression = detector;
            saveAs.saveCurrent = saveCurrent;
            saveAs.saveCurrentButton = save;
            var load = Button(panel, "Load", "Load").gameObject.AddComponent<LoadSelected>();
            load.openSeeExpression = detector;
            load.saveCurrent = saveCurrent;
            load.saveCurrentButton = save;
            var reset = Button(panel, "Reset", "Reset").gameObject.AddComponent<Reset>();
            reset.openSeeExpression = detector;
            reset.saveCurrent = saveCurrent;
            reset.saveCurrentButton = save;
            // The stabilizer slider runs from 0 to 30 and starts at 5.
            Slider(panel, "Stabilizer", 0f, 30f, 5f, true).gameObject.AddComponent<ExpressionStabilizerAdjust>().openSeeExpression = detector;

            var quit = new GameObject("QuitCheck", typeof(ResolutionFixer), typeof(QuitCheck));
            quit.GetComponent<QuitCheck>().saveSelected = saveAs;
            // This uses the class member Canvas, not the canvas parameter. A child named Main must
            // exist under it, or Find returns null and reading gameObject throws.
            quit.GetComponent<QuitCheck>().watchCam = Canvas.transform.Find("Main").gameObject;
            var fixer = quit.GetComponent<ResolutionFixer>();

            var general = canvas.Find("Settings/General");
            Button(general, "FactoryReset", "Factory reset").gameObject.AddComponent<FactoryReset>();
            var resizable = Toggle(general, "Resizable", "Resizable window").gameObject.AddComponent<ToggleResizableWindow>();
            resizable.resolutionFixer = fixer;
            // Index 0 is Custom; the Custom container below holds the width and height fields and
            // the Set button.
            var switcher = Dropdown(general, "Resolution", "Custom", "960x540", "1280x720", "1600x900", "1920x1080").gameObject.AddComponent<ResolutionSwitcher>();
            switcher.toggleResizableWindow = resizable;
            switcher.resolutionFixer = fixer;
            switcher.dropdown = switcher.GetComponent<Dropdown>();
            switcher.custom = UI("Custom", general);
            switcher.width = InputField(switcher.custom.transform, "Width", "");
            switcher.height = InputField(switcher.custom.transform, "Height", "");
            switcher.setBtn = Button(switcher.custom.transform, "Set", "Set");

            // Both vsync toggles join one ToggleGroup, so at most one is on. They carry vsyncValue
            // 0 and 1.
            var group = UI("VSync", general, typeof(ToggleGroup)).GetComponent<ToggleGroup>();
            var vsyncOff = Toggle(group.transform, "Off", "No vsync");
            var vsyncOn = Toggle(group.transform, "On", "Vsync");
            vsyncOff.group = group;
            vsyncOn.group = group;
            vsyncOff.gameObject.AddComponent<SetVSync>().vsyncValue = 0;
            var setVSync = vsyncOn.gameObject.AddComponent<SetVSync>();
            setVSync.vsyncValue = 1;
            var cap = new GameObject("FramerateCap", typeof(EnforceFramerateCap)).GetComponent<EnforceFramerateCap>();
            // The frame-rate cap gets the on-toggle's SetVSync and the target-frame-rate field,
            // which starts at 60.
            cap.setVSync = setVSync;
            cap.setTargetFramerate = InputField(general, "TargetFramerate", "60").gameObject.AddComponent<SetTargetFramerate>();

            var priority = new GameObject("MultimediaPriority", typeof(SetMultimediaPriority)).GetComponent<SetMultimediaPriority>();
            // Both toggles start off, and each change forwards its bool to the multimedia priority
            // object.
            SettingToggle(general, "MMCSS", "Multimedia scheduling", false).onValueChanged.AddListener(priority.SetMCSS);
            SettingToggle(general, "GPUPriority", "GPU priority", false).onValueChanged.AddListener(priority.SetGPUPriority);

            new GameObject("ProfilerDataLogger", typeof(ProfilerDataLogger));
        }
    }
}
