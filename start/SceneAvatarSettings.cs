/*
 * Wires the avatar-related settings to objects that BuildAvatar made. The loader is found by the
 * name "AvatarLoader", and its VMC manager and that manager's secondary share one head IK weight
 * controller. It builds the avatar panel's toggles and sliders, then calls helpers for iPhone
 * tracking, the expression detection group and the Leap Motion button with its hotkey fields.
 * Lookups such as the Tracking, Expressions and General panels, the LipSync toggle and the camera
 * preset dropdown require the audio and avatar builders to have run first.
 */
using System.Collections.Generic;
using System.Linq;
using OpenSee;
using UnityEngine;
using UnityEngine.UI;
using VRM;

namespace Start
{
    public static partial class SceneBuilder
    {
        /// <summary>
        /// Settings that act on the loaded avatar (synthetic gaze, stiffness, locomotion, offscreen
        /// updates, hiding), iPhone face tracking with the head IK weight, the avatar's effect
        /// overrides, expression detection modes, the Leap tracking button and the global hotkeys.
        /// </summary>
        static void BuildAvatarSettings(Transform canvas)
        {
            var loader = GameObject.Find("AvatarLoader").GetComponent<AvatarLoader>();
            var driver = GameObject.Find("Driver").GetComponent<OpenSeeVRMDriver>();
            var ikTarget = GameObject.Find("IKTargetWrapper/IKTarget").GetComponent<OpenSeeIKTarget>();
            var tracker = GameObject.Find("Tracker");
            var character = GameObject.Find("Character");
            // VRMLookAtHead is added only when the character has none, so a second run adds no
            // duplicate.
            if (character.GetComponent<VRMLookAtHead>() == null) character.AddComponent<VRMLookAtHead>();
            var settings = canvas.Find("Settings");
            var avatarPanel = settings.Find("Avatar");

            var headIK = new GameObject("HeadIKWeight", typeof(HeadIKWeightController)).GetComponent<HeadIKWeightController>();
            headIK.openSee = GameObject.Find("OpenSee").GetComponent<OpenSee.OpenSee>();
            headIK.avatarLoader = loader;
            // Both VMC receivers get one shared controller. The secondary is reached through the
            // primary manager.
            loader.vmcReceiverManager.headIKWeightController = loader.vmcReceiverManager.secondary.headIKWeightController = headIK;

            var gaze = Toggle(avatarPanel, "SyntheticGaze", "Synthetic gaze");
            var gazeType = Dropdown(avatarPanel, "GazeType", "Look target", "Camera");
            var synthetic = gaze.gameObject.AddComponent<ToggleSyntheticGaze>();
            synthetic.openSeeLauncher = tracker.GetComponent<OpenSeeLauncher>();
            synthetic.openSeeVRMDriver = driver;
            synthetic.switchTrackerOptions = tracker.GetComponent<SwitchTrackerOptions>();
            // There are two gaze targets: LookTarget under the IK target's LookOverdrive, and the
            // main camera.
            synthetic.lookAtTarget = ikTarget.transform.Find("LookOverdrive/LookTarget");
            synthetic.lookAtCamera = GameObject.Find("CameraAnchor/MainCamera").transform;
            synthetic.avatarLoader = loader;
            synthetic.gazeType = gazeType;
            var tracking = settings.Find("Tracking");
            // The tracking panel's gaze sensitivity and offset controls are passed as unrelated to
            // synthetic gaze.
            synthetic.unrelated = new[] { tracking.Find("GazeSensitivity").gameObject, tracking.Find("GazeOffsetX").gameObject, tracking.Find("GazeOffsetY").gameObject };

            // Body stiffness runs 0 to 180 and starts at 120. The neck and shoulder sliders below
            // start at 0.2 of 5 and at 0 of 1.
            Slider(avatarPanel, "BodyStiffness", 0f, 180f, 120f).gameObject.AddComponent<BodyStiffnessAdjust>().avatarLoader = loader;
            Slider(avatarPanel, "NeckStiffness", 0f, 5f, 0.2f).gameObject.AddComponent<NeckStiffnessAdjust>().avatarLoader = loader;
            Slider(avatarPanel, "ShoulderStiffness", 0f, 1f, 0f).gameObject.AddComponent<ShoulderStiffnessAdjust>().avatarLoader = loader;
            Toggle(avatarPanel, "Locomotion", "Locomotion").gameObject.AddComponent<ToggleLocomotion>().avatarLoader = loader;
            Toggle(avatarPanel, "NoOffscreenUpdates", "Don't update offscreen").gameObject.AddComponent<ToggleUpdateOffscreen>().avatarLoader = loader;
            // The setting is stored as HideModel and defaults to off. ToggleHideModel gets both
            // the default character and the loaded avatar's container.
            var hide = SettingToggle(avatarPanel, "HideModel", "Hide model", false);
            var hideModel = hide.gameObject.AddComponent<ToggleHideModel>();
            hideModel.cecil = character;
            hideModel.model = loader.avatarContainer.gameObject;
            hide.onValueChanged.AddListener(hideModel.SetHideModel);

            var pp = GameObject.Find("PostProcessing");
            // PPEffectApplier is added beside the existing PostProcessingSetup on the
            // PostProcessing object.
            var applier = pp.AddComponent<PPEffectApplier>();
            applier.ppSetup = pp.GetComponent<PostProcessingSetup>();
            applier.avatarLoader = loader;

            BuildFacialMocap(tracking, driver, ikTarget, headIK, synthetic);
            BuildExpressionDetection(settings.Find("Expressions"), driver, loader.vmcReceiverManager);
            BuildLeapButton(tracking.Find("Leap"), driver, ikTarget);

            var hotkeys = SettingToggle(settings.Find("General"), "GlobalHotkeys", "Global hotkeys", true);
            // Each change writes driver.hotkeys directly.
            hotkeys.onValueChanged.AddListener(on => driver.hotkeys = on);
        }

        static void BuildFacialMocap(Transform tracking, OpenSeeVRMDriver driver, OpenSeeIKTarget ikTarget, HeadIKWeightController headIK, ToggleSyntheticGaze synthetic)
        {
            var go = new GameObject("FacialMocap");
            // The object is inactive while the receiver is added and filled, and the receiver is
            // disabled. When the object is activated, Awake runs with every reference set, but
            // OnEnable and Update wait until the receiver is enabled.
            go.SetActive(false);
            var receiver = go.AddComponent<FacialMocapReceiver>();
            receiver.enabled = false;
            receiver.vrmDriver = driver;
            receiver.ikTarget = ikTarget;
            receiver.headIKWeightController = headIK;
            receiver.toggleFaceTracking = PlayerConsole.Find("Canvas/Main/FaceTracking").GetComponent<ToggleFaceTracking>();
            receiver.toggleSyntheticGaze = synthetic;
            receiver.translationAdjust = tracking.Find("TranslationScale").GetComponent<TranslationAdjust>();
            go.SetActive(true);

            var panel = UI("IPhone", tracking, typeof(VerticalLayoutGroup)).transform;
            // Stored as IFMEnabled and defaults to off.
            SettingToggle(panel, "On", "iPhone tracking", false, "IFMEnabled").onValueChanged.AddListener(receiver.SetIFMEnabled);
            var ip = InputField(panel, "IP", "");
            var ipSetting = ip.gameObject.AddComponent<SettingInput>();
            ipSetting.settingName = "IFMIP";
            // The IP starts empty and is stored as IFMIP. SetIP receives every keystroke, unlike
            // the VMC port, which waits for editing to end.
            ip.onValueChanged.AddListener(receiver.SetIP);
            var mode = tracking.parent.Find("General/IFacialMocapMode").GetComponent<Dropdown>();
            // VTube Studio becomes the last option of the existing mode dropdown. SetMode receives
            // its index, which equals the number of options the dropdown had before.
            mode.AddOptions(new List<string> { "VTube Studio" });
            mode.onValueChanged.AddListener(receiver.SetMode);
            // These three are stored under IFM keys and default to on.
            SettingToggle(panel, "Blendshapes", "Blendshapes", true, "IFMBlendshapes").onValueChanged.AddListener(receiver.SetReceiveBlendshapes);
            SettingToggle(panel, "Eyes", "Eyes", true, "IFMEyes").onValueChanged.AddListener(receiver.SetReceiveEyes);
            SettingToggle(panel, "Head", "Head", true, "IFMHead").onValueChanged.AddListener(receiver.SetReceiveHead);
        }

        static void BuildExpressionDetection(Transform panel, OpenSeeVRMDriver driver, VMCReceiverManager vmc)
        {
            var box = UI("Detection", panel, typeof(ToggleGroup));
            var group = box.GetComponent<ToggleGroup>();
            var full = Toggle(box.transform, "Full", "Expression detection");
            var simple = Toggle(box.transform, "Simple", "Simple expression detection");
            var none = Toggle(box.transform, "None", "No expression detection", true);
            // All three toggles share one ToggleGroup, so turning one on turns the others off.
            // None starts on.
            foreach (var t in new[] { full, simple, none }) t.group = group;
            // The detection component sits on the Full toggle and holds the Simple and None
            // toggles.
            var detection = full.gameObject.AddComponent<ToggleExpressionDetection>();
            detection.openSeeExpression = GameObject.Find("OpenSeeExpression").GetComponent<OpenSeeExpression>();
            detection.vmcReceiverManager = vmc;
            detection.openSeeVRMDriver = driver;
            // Calibration/Stabilizer must already exist under the Expressions panel.
            detection.stabilizerSetting = panel.Find("Calibration/Stabilizer").gameObject;
            detection.simpleToggle = simple;
            detection.noneToggle = none;
            // Smoothing runs 0.01 to 0.99 and starts at 0.5. Sensitivity runs 0.01 to 5 and starts
            // at 1.
            detection.simpleSmoothing = SimpleSlider(box.transform, "SimpleSmoothing", 0.99f, 0.5f);
            detection.simpleSensitivity = SimpleSlider(box.transform, "SimpleSensitivity", 5f, 1f);
            detection.simpleSettings = new[] { detection.simpleSmoothing.gameObject, detection.simpleSensitivity.gameObject };
        }

        static void BuildLeapButton(Transform leapPanel, OpenSeeVRMDriver driver, OpenSeeIKTarget ikTarget)
        {
            var btn = Button(leapPanel, "Track", "Leap Motion tracking");
            // Outside the settings window, so that its hotkeys work while the window is closed.
            var leap = new GameObject("LeapToggle").AddComponent<ToggleLeapMotion>();
            leap.btn = btn;
            leap.handController = Object.FindObjectOfType<FinalIKOrionLeapHandController>();
            leap.openSeeVRMDriver = driver;
            leap.openSeeIKTarget = ikTarget;
            leap.watchKeys = GameObject.Find("WatchKeys").GetComponent<WatchKeys>();
            // These paths require the audio panel and the camera preset dropdown to be built
            // already.
            leap.toggleAudioLipSync = PlayerConsole.Find("Canvas/Settings/General/Audio/LipSync").GetComponent<ToggleAudioLipSync>();
            leap.toggleCloseCamera = PlayerConsole.Find("Canvas/Settings/Camera/View/CameraPreset").GetComponent<ToggleCloseCamera>();
            leap.hotkeyManager = Object.FindObjectOfType<HotkeyManager>();
            // A hotkey field per action, named after it.
            var hotkeys = UI("Hotkeys", leapPanel, typeof(VerticalLayoutGroup)).transform;
            // Five fixed actions plus Custom_Cam_1 to Custom_Cam_10 give fifteen hotkey fields.
            string[] actions = { "Track_Leap_Motion", "Toggle_Lip_Sync", "Reset_Position", "Default_Cam", "Closer_Cam" };
            foreach (var action in actions.Concat(Enumerable.Range(1, 10).Select(i => "Custom_Cam_" + i)))
            {
                var field = Button(hotkeys, action, "");
                var name = field.gameObject.AddComponent<ExpressionName>();
                (name.expression, name.openSeeVRMDriver, name.hotkeyManager) = (action, driver, leap.hotkeyManager);
                var assigner = field.gameObject.AddComponent<HotkeyAssigner>();
                (assigner.expressionName, assigner.holder, assigner.label) = (name, leap, field.transform.Find("Text").GetComponent<Text>());
            }
        }

        /// <summary>A simple-mode slider; its binder gives the double-click default and keeps the key the detection toggle reads.</summary>
        static Slider SimpleSlider(Transform panel, string name, float max, float value)
        {
            // The minimum is fixed at 0.01.
            var slider = Slider(panel, name, 0.01f, max, value);
            var setting = slider.gameObject.AddComponent<SettingSlider>();
            // Replace turns SimpleSmoothing into the key SimpleExpressionSmoothing, and
            // SimpleSensitivity into SimpleExpressionSensitivity.
            setting.settingName = name.Replace("Simple", "SimpleExpression");
            setting.defaultValue = value;
            return slider;
        }

        static Toggle SettingToggle(Transform panel, string name, string text, bool on, string setting = null)
        {
            var toggle = Toggle(panel, name, text, on);
            var binder = toggle.gameObject.AddComponent<SettingToggle>();
            // Without an explicit key, the toggle's name is the key, as with HideModel. The
            // starting state is also the stored default.
            binder.settingName = setting ?? name;
            binder.defaultValue = on;
            return toggle;
        }
    }
}
