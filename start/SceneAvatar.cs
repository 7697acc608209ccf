/*
 * Creates the avatar loader and wires it up: one object holds AvatarLoader, IKRunner,
 * LoadVRMButton and VRoidAvatarLoading, and gets references found by name in the scene. It then
 * builds the start screen's avatar list and preview, the readiness hints and the start-up restore.
 * After that come camera presets, the arm angle slider with hips lock and T-pose, wind, and two
 * VMC receivers. Scene objects are looked up by name or path. GameObject.Find returns null for a
 * missing one, so the member access that follows then throws.
 */
using RootMotion.FinalIK;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class SceneBuilder
    {
        /// <summary>
        /// The metadata loop gives out text boxes by position (0 is Title, 10 is LicenseURL).
        /// Reordering this array changes which preview field shows which text.
        /// </summary>
        static readonly string[] MetaFields = { "Title", "Author", "Version", "Contact", "Reference", "CanPerform", "Violence", "Sexual", "Commercial", "License", "LicenseURL" };
        /// <summary>
        /// The index order must match the setters array in BuildVMCReceivers. Indexes 1 to 3
        /// (Blendshapes, EyeBones, JawBone) start on, and the rest start off.
        /// </summary>
        static readonly string[] TrackParts = { "FaceFeatures", "Blendshapes", "EyeBones", "JawBone", "NeckHead", "Wrists", "Fingers", "HandsToShoulders", "SpineChest", "LowerBody" };

        /// <summary>
        /// The avatar loader with its references, IK runner, the avatar list and preview on the start
        /// screen, the start-up restore, camera presets, arm angle and the VMC receivers.
        /// </summary>
        static void BuildAvatar(Transform canvas)
        {
            var character = GameObject.Find("Character");
            var driver = GameObject.Find("Driver").GetComponent<OpenSeeVRMDriver>();
            var wrapper = GameObject.Find("IKTargetWrapper").transform;
            var anchor = GameObject.Find("CameraAnchor");
            var camGo = PlayerConsole.Find("CameraAnchor/MainCamera");
            var start = canvas.Find("StartScreen");

            // The four components share one object, so they can reach each other through
            // GetComponent on loaderGo. The loader also gets the runner and the button as explicit
            // fields below.
            var loaderGo = new GameObject("AvatarLoader", typeof(AvatarLoader), typeof(IKRunner), typeof(LoadVRMButton), typeof(VRoidAvatarLoading));
            var loader = loaderGo.GetComponent<AvatarLoader>();
            var ikRunner = loaderGo.GetComponent<IKRunner>();
            var loadButton = loaderGo.GetComponent<LoadVRMButton>();
            loaderGo.GetComponent<VRoidAvatarLoading>().avatarLoader = loader;
            // WatchKeys.Update calls ResetSkeleton through this reference whenever its
            // resetSkeleton flag is set.
            GameObject.Find("WatchKeys").GetComponent<WatchKeys>().avatarLoader = loader;
            loader.cecil = character;
            loader.avatarAnimator = character.GetComponent<Animator>();
            // These new objects (tracking space, avatar container, reflection probe) have no
            // parent, so they sit at the scene root.
            loader.trackingSpace = new GameObject("TrackingSpace").transform;
            loader.avatarContainer = new GameObject("AvatarContainer").transform;
            loader.reflectionProbe = new GameObject("ReflectionProbe", typeof(ReflectionProbe)).GetComponent<ReflectionProbe>();
            loader.ikTargetWrapper = wrapper;
            loader.openSeeIKTarget = wrapper.Find("IKTarget");
            loader.lookOverdrive = wrapper.Find("IKTarget/LookOverdrive");
            loader.openSeeVRMDriver = driver;
            loader.cameraAnchor = anchor.transform;
            loader.cam = camGo.transform;
            loader.mouseCamera = anchor.GetComponent<MouseCamera>();
            loader.cameraManager = camGo.GetComponent<CameraManager>();
            loader.focalLengthAdjust = canvas.Find("Settings/Camera/View/FocalLength").GetComponent<FocalLengthAdjust>();
            loader.leapMotionSetup = Object.FindObjectOfType<LeapMotionSetup>();
            loader.expressionSetup = Object.FindObjectOfType<ExpressionSetup>();
            loader.vmcSendData = Object.FindObjectOfType<VMCSendData>();
            loader.loadVRMButton = loadButton;
            loader.vroidAvatarLoading = loaderGo.GetComponent<VRoidAvatarLoading>();
            loader.ikRunner = ikRunner;
            loader.animatorController = new RuntimeAnimatorController { name = "Avatar" };
            loader.modelCredits = Label(canvas, "ModelCredits", "Default character").gameObject;

            // The preview: the models shown on a turntable at the origin, with their camera rig.
            var previewGo = new GameObject("AvatarPreview", typeof(AvatarPreview));
            var preview = previewGo.GetComponent<AvatarPreview>();
            loader.avatarPreview = preview;
            preview.previewController = new RuntimeAnimatorController { name = "Preview" };
            preview.previewCameraContainer = new GameObject("CameraRig").transform;
            preview.previewCameraContainer.SetParent(previewGo.transform, false);
            var previewCam = new GameObject("PreviewCamera", typeof(Camera));
            previewCam.transform.SetParent(preview.previewCameraContainer, false);
            // Two units out on local Z and turned 180 degrees about Y, so forward (0,0,1) becomes
            // (0,0,-1). The camera looks back at the rig's origin.
            previewCam.transform.localPosition = new Vector3(0f, 0f, 2f);
            previewCam.transform.localRotation = Quaternion.AngleAxis(180f, Vector3.up);
            // A disabled camera does not render to the screen each frame on its own.
            previewCam.GetComponent<Camera>().enabled = false;
            // The default preview model is a copy of the scene character. DestroyImmediate removes
            // its VRIK before any frame, so the copy runs no IK. It stays inactive here.
            var cecilPreview = Object.Instantiate(character, previewGo.transform);
            cecilPreview.name = "Default";
            Object.DestroyImmediate(cecilPreview.GetComponent<VRIK>());
            cecilPreview.SetActive(false);
            preview.cecilAvatar = cecilPreview;

            // The avatar list: entries from avatarList.ini, and the fixed default character entry last.
            var avatars = UI("Avatars", start);
            avatars.SetActive(false); // until the list's references are set
            var list = UI("List", avatars.transform, typeof(GridLayoutGroup), typeof(AvatarList)).GetComponent<AvatarList>();
            var info = UI("Info", avatars.transform);
            list.informationPanel = info;
            // The text boxes are created in MetaFields order and assigned by index, so fields[0]
            // is Title and fields[10] is LicenseURL.
            var fields = new TextMeshProUGUI[MetaFields.Length];
            for (int i = 0; i < MetaFields.Length; i++)
                fields[i] = UI(MetaFields[i], info.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            preview.title = fields[0]; preview.author = fields[1]; preview.version = fields[2]; preview.contact = fields[3];
            preview.reference = fields[4]; preview.canPerform = fields[5]; preview.violence = fields[6]; preview.sexual = fields[7];
            preview.commercialUse = fields[8]; preview.license = fields[9]; preview.licenseURL = fields[10];
            preview.freezePoseWarning = Label(info.transform, "PoseWarning", "The model is not in T-pose.").gameObject;
            preview.VRoidPreview = UI("VRoidPreview", info.transform, typeof(RawImage)).GetComponent<RawImage>();

            var defaultEntry = Button(list.transform, "Default", "Default character");
            // The default entry is a plain button, not an AvatarSelect. A click clears the list
            // selection first, then loads the default character into the preview.
            defaultEntry.onClick.AddListener(() => { list.Deselect(); preview.LoadCecil(); });
            var add = Button(avatars.transform, "Add", "Add avatar");
            add.onClick.AddListener(list.OpenAvatar);
            var remove = Button(avatars.transform, "Remove", "Remove avatar");
            remove.onClick.AddListener(list.RemoveAvatar);
            preview.removeAvatarButton = remove.gameObject;
            var load = Button(avatars.transform, "Load", "Load avatar");
            load.onClick.AddListener(loadButton.LoadSelectedAvatar);
            list.selectButton = load;
            load.interactable = false; // until a file entry is selected
            var loadFile = Button(avatars.transform, "LoadFile", "Load avatar file");
            loadFile.onClick.AddListener(loadButton.Click);
            var startButton = start.Find("Start").GetComponent<Button>();
            preview.startButton = startButton;
            preview.avatarList = list;
            loadButton.avatarLoader = loader;
            // LoadVRMButton gets the Load, Load file and Start buttons as one group.
            loadButton.buttons = new[] { load, loadFile, startButton };
            loadButton.loadingMessage = Label(canvas, "LoadingAvatar", "Loading avatar...").gameObject;
            loadButton.loadingMessage.SetActive(false);
            var startTracking = startButton.GetComponent<StartTracking>();
            startTracking.loadVRMButton = loadButton;

            // The entry template is parented under the inactive Prefabs object, so it stays
            // hidden. Each entry made from it carries EntryName, which renames it after its file.
            var entry = UI("AvatarEntry", Prefabs(), typeof(Image), typeof(AvatarSelect), typeof(EntryName));
            var select = entry.GetComponent<AvatarSelect>();
            select.nameText = UI("Name", entry.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            select.thumbnail = UI("Thumbnail", entry.transform, typeof(RawImage)).GetComponent<RawImage>();
            // These are plain named sprites with no texture, used as the selected and unselected
            // backgrounds.
            select.selectedBG = new Sprite { name = "Selected" };
            select.unselectedBG = new Sprite { name = "Unselected" };
            list.avatarSelectPrefab = entry;
            avatars.SetActive(true);

            // CheckStartReady gets the start button, both start dropdowns and the preview. It also
            // gets one hint label for each missing choice: camera, camera settings and avatar.
            var ready = UI("Hints", start, typeof(CheckStartReady)).GetComponent<CheckStartReady>();
            ready.startButton = startButton;
            ready.cameraDropdown = start.Find("Camera").GetComponent<Dropdown>();
            ready.cameraSettingsDropdown = start.Find("Mode").GetComponent<Dropdown>();
            ready.avatarPreview = preview;
            ready.noCamera = Label(ready.transform, "NoCamera", "Choose a camera.").gameObject;
            ready.noCameraSettings = Label(ready.transform, "NoCameraSettings", "Choose the camera settings.").gameObject;
            ready.noAvatar = Label(ready.transform, "NoAvatar", "Choose an avatar.").gameObject;

            // Start-up restore: waits, restores the saved choices, then shows the filled microphone list.
            var restore = UI("Restore", start, typeof(LoadCamList)).GetComponent<LoadCamList>();
            Label(restore.transform, "Text", "Loading...");
            restore.openSeeLauncher = GameObject.Find("Tracker").GetComponent<OpenSee.OpenSeeLauncher>();
            restore.openSeeWebcamInfo = restore.openSeeLauncher.GetComponent<OpenSee.OpenSeeWebcamInfo>();
            restore.openSeeExpression = GameObject.Find("OpenSeeExpression").GetComponent<OpenSee.OpenSeeExpression>();
            restore.openSeeVRMDriver = driver;
            restore.cameraDropdown = ready.cameraDropdown;
            // The microphone dropdown starts hidden and is the restore's next object. Each choice
            // passes its option index straight to driver.SetMicrophone.
            restore.micDropdown = Dropdown(start, "Microphone");
            restore.micDropdown.gameObject.SetActive(false);
            restore.micDropdown.onValueChanged.AddListener(driver.SetMicrophone);
            restore.next = restore.micDropdown.gameObject;
            restore.ipText = start.Find("IP").GetComponent<InputField>();
            restore.portText = start.Find("Port").GetComponent<InputField>();
            // The blink toggles and the gaze strength slider must already exist under
            // Settings/Tracking.
            var tracking = canvas.Find("Settings/Tracking");
            restore.toggleAutoBlink = tracking.Find("AutoBlink").GetComponent<Toggle>();
            restore.toggleSmoothAutoBlink = tracking.Find("SmoothAutoBlink").GetComponent<Toggle>();
            restore.gazeStrengthAdjust = tracking.Find("GazeStrength").GetComponent<Slider>();
            restore.avatarLoader = loader;
            restore.avatarList = list;

            // Camera presets: far, close and ten custom slots, with record and clear for the custom ones.
            var view = canvas.Find("Settings/Camera/View");
            // There are twelve names: index 0 is Far, 1 is Close, and indexes 2 to 11 are Custom 1
            // to Custom 10. For example, i = 2 gives "Custom " + 1.
            var presets = new string[12];
            presets[0] = "Far"; presets[1] = "Close";
            for (int i = 2; i < 12; i++) presets[i] = "Custom " + (i - 1);
            var closeCamera = Dropdown(view, "CameraPreset", presets).gameObject.AddComponent<ToggleCloseCamera>();
            closeCamera.dropdown = closeCamera.GetComponent<Dropdown>();
            closeCamera.avatarLoader = loader;
            closeCamera.mouseCamera = loader.mouseCamera;
            closeCamera.recordBtn = Button(view, "Record", "Record camera");
            closeCamera.clearBtn = Button(view, "Clear", "Clear camera");
            // Each hint label shares its index with a dropdown option, so Hint2 reads "Custom 1
            // view".
            closeCamera.buttons = new GameObject[12];
            for (int i = 0; i < 12; i++)
                closeCamera.buttons[i] = Label(closeCamera.transform, "Hint" + i, presets[i] + " view").gameObject;

            var panel = canvas.Find("Settings/Avatar");
            // Starts at 77 within -90 to 90. The same ArmAngleAdjust instance goes to both the
            // loader and the preview.
            var arm = Slider(panel, "ArmAngle", -90f, 90f, 77f).gameObject.AddComponent<ArmAngleAdjust>();
            arm.avatarLoader = loader;
            loader.armAngleAdjust = arm;
            preview.armAngleAdjust = arm;
            // Each tuple is name, label, starting state and setter. SettingToggle keeps the
            // setting under the name, with the starting state as its default, and every later
            // change goes to the setter.
            foreach (var (name, text, on, setter) in new (string, string, bool, UnityEngine.Events.UnityAction<bool>)[] {
                ("HipsLock", "Lock hips", true, loader.SetHipsLock), ("TPose", "T-pose", false, arm.SetTPose) })
                SettingToggle(panel, name, text, on).onValueChanged.AddListener(setter);
            // Wind goes on the general panel, and the VMC receivers go on the avatar panel.
            BuildWind(canvas.Find("Settings/General"), loader);
            BuildVMCReceivers(panel, loader, ikRunner, driver);
        }

        /// <summary>Wind on the model: the general panel's strength slider, with the switch, chest, angle and pace settings beside it.</summary>
        static void BuildWind(Transform general, AvatarLoader loader)
        {
            // The strength slider must already exist under General. Only its listener is added
            // here.
            general.Find("WindStrength").GetComponent<Slider>().onValueChanged.AddListener(loader.SetWindStrength);
            foreach (var (name, text, on, setter) in new (string, string, bool, UnityEngine.Events.UnityAction<bool>)[] {
                ("Wind", "Wind", false, loader.SetWind), ("WindSkipChest", "No wind on the chest", true, loader.SetWindSkipChest) })
                SettingToggle(general, name, text, on).onValueChanged.AddListener(setter);
            // The angle runs 0 to 360 and starts at 0. The time factor runs 0.1 to 5 and starts at
            // 1. Each SettingSlider keeps its value under the slider's name, with that start as
            // the default.
            foreach (var (name, min, max, value, setter) in new (string, float, float, float, UnityEngine.Events.UnityAction<float>)[] {
                ("WindAngle", 0f, 360f, 0f, loader.SetWindAngle), ("WindTimeFactor", 0.1f, 5f, 1f, loader.SetWindTimeFactor) })
            {
                var slider = Slider(general, name, min, max, value);
                var setting = slider.gameObject.AddComponent<SettingSlider>();
                setting.settingName = name;
                setting.defaultValue = value;
                slider.onValueChanged.AddListener(setter);
            }
        }

        /// <summary>The primary VMC receiver, mixing received and local tracking, and a second receiver on its own port.</summary>
        static void BuildVMCReceivers(Transform panel, AvatarLoader loader, IKRunner ikRunner, OpenSeeVRMDriver driver)
        {
            var faceTracking = PlayerConsole.Find("Canvas/Main/FaceTracking").GetComponent<ToggleFaceTracking>();
            var secondaryGo = new GameObject("VMCReceiver2");
            // The object is inactive before the manager is added, so the manager's Awake and
            // OnEnable do not run here. GetComponent must find a uOscServer on the object. Its
            // port is set to 39540, one above the primary's default 39539.
            secondaryGo.SetActive(false);
            var secondary = secondaryGo.AddComponent<VMCReceiverManager>();
            secondary.GetComponent<uOSC.uOscServer>().port = 39540;
            var primaryGo = PlayerConsole.Find("VMCReceiver");
            var primary = primaryGo.AddComponent<VMCReceiverManager>();
            // BuildAvatarSettings reaches the second receiver later through
            // loader.vmcReceiverManager.secondary.
            primary.secondary = secondary;
            // Both receivers share the same loader, driver, face tracking toggle and IK runner.
            foreach (var manager in new[] { primary, secondary })
            {
                manager.avatarLoader = loader;
                manager.vrmDriver = driver;
                manager.toggleFaceTracking = faceTracking;
                manager.ikRunner = ikRunner;
            }
            loader.vmcReceiverManager = primary;

            var vmc = UI("VMCReceiver", panel, typeof(VerticalLayoutGroup)).transform;
            // Each of these is stored under "VMCReceiver" plus its name, for example
            // VMCReceiverMixAndMatch.
            VMCToggle(vmc, "Receive", "Receive VMC data", false, primary.SetVMCEnabled);
            VMCPort(vmc, "Port", "39539", primary.SetVMCPort);
            primary.mixAndMatchToggle = VMCToggle(vmc, "MixAndMatch", "Mix and match", false, primary.SetMixAndMatch);
            VMCToggle(vmc, "ApplyRootPosition", "Apply root position", true, primary.SetApplyRootPosition);
            VMCToggle(vmc, "ApplyRootRotation", "Apply root rotation", true, primary.SetApplyRootRotation);
            VMCToggle(vmc, "ApplyHipsPosition", "Apply hips position", true, primary.SetApplyHipsPosition);
            VMCToggle(vmc, "ApplyBonePositions", "Apply bone positions", false, primary.SetApplyBonePositions);
            VMCToggle(vmc, "EnableExpressions", "Expressions", false, primary.SetEnableExpressions);
            VMCToggle(vmc, "ExpressionDetection", "Expression detection", false, primary.SetExpressionDetection);
            UnityEngine.Events.UnityAction<bool>[] setters = { primary.SetTrackFaceFeatures, primary.SetTrackBlendshapes, primary.SetTrackEyeBones, primary.SetTrackJawBone,
                primary.SetTrackNeckHead, primary.SetTrackWrists, primary.SetTrackFingers, primary.SetTrackHandsToShoulders, primary.SetTrackSpineChest, primary.SetTrackLowerBody };
            // Toggle i pairs TrackParts[i] with setters[i]. For example, i = 3 builds
            // TrackJawBone, starting on because 0 < 3 < 4, and wires it to SetTrackJawBone.
            for (int i = 0; i < TrackParts.Length; i++)
                VMCToggle(vmc, "Track" + TrackParts[i], "Track " + TrackParts[i], i > 0 && i < 4, setters[i]);
            VMCToggle(vmc, "Receive2", "Receive on a second port", false, secondary.SetVMCEnabled);
            VMCPort(vmc, "Port2", "39540", secondary.SetVMCPort);
            // The sender panel's SendEarly toggle also drives the primary receiver, so that panel
            // must already exist.
            PlayerConsole.Find("Canvas/Settings/Avatar/VMCSender/SendEarly").GetComponent<Toggle>().onValueChanged.AddListener(primary.SetSendEarly);
        }

        static Toggle VMCToggle(Transform panel, string name, string text, bool on, UnityEngine.Events.UnityAction<bool> setter)
        {
            // The setting key prefixes the name, so "Receive2" is stored as VMCReceiverReceive2.
            // The toggle is returned so the mix and match one can be kept.
            var toggle = SettingToggle(panel, name, text, on, "VMCReceiver" + name);
            toggle.onValueChanged.AddListener(setter);
            return toggle;
        }

        static void VMCPort(Transform panel, string name, string port, UnityEngine.Events.UnityAction<string> setter)
        {
            var input = InputField(panel, name, port);
            var setting = input.gameObject.AddComponent<SettingInput>();
            setting.settingName = "VMCReceiver" + name;
            setting.defaultValue = port;
            // The port text reaches the setter only when editing ends, not on each keystroke.
            input.onEndEdit.AddListener(setter);
        }

        static Transform Prefabs()
        {
            var prefabs = PlayerConsole.Find("Prefabs");
            // An existing Prefabs object is reused. Otherwise one is created inactive, so
            // templates placed under it stay hidden and do not start.
            if (prefabs == null)
            {
                prefabs = new GameObject("Prefabs");
                prefabs.SetActive(false);
            }
            return prefabs.transform;
        }
    }
}

namespace Start
{
    /// <summary>Names an avatar list entry after its file, so that console lines can address each entry.</summary>
    public class EntryName : MonoBehaviour
    {
        /// <summary>
        /// This runs when the entry starts, so filename must be set by then. GetFileName keeps only
        /// the last part: "avatars/model.vrm" becomes "model.vrm".
        /// </summary>
        void Start() { name = System.IO.Path.GetFileName(GetComponent<AvatarSelect>().filename); }
    }
}
