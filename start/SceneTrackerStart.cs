/*
 * Builds the tracker start screen and the main screen around one OpenSeeLauncher. A Tracker object
 * carries the launcher, webcam info and point display, and SwitchTrackerOptions collects them
 * together with the start-screen controls. AliveWatch on Main watches the launcher and the options
 * and shows edge warnings or a tracker error. StartTracking swaps the start screen for Main, while
 * ToggleFaceTracking, RestartTracker and the benchmark work on the same options. Tracking-panel
 * copies of the priority, Blackmagic and camera settings take their values from the options and
 * restart the tracker while Main is active. Blink toggles come last.
 */
using UnityEngine;
using UnityEngine.UI;
using OpenSee;

namespace Start
{
    public static partial class SceneBuilder
    {
        /// <summary>
        /// A dropdown index maps to this order: index 0 is model 4 and index 5 is model -1.
        /// </summary>
        static readonly string[] Models = { "Wink optimized (model 4)", "Best quality (model 3)", "High quality (model 2)", "Medium quality (model 1)",
            "Low quality (model 0)", "Lowest quality, fastest (model -1)", "Between low and medium (model -2)", "Between medium and high (model -3)" };

        /// <summary>
        /// The tracker launcher with the start screen's camera, mode, fps and model choices, network
        /// tracking fields, start and benchmark buttons; the main screen with the face-tracking toggle,
        /// the settings button, the tracker error panel and edge warnings; the tracker and blink settings.
        /// </summary>
        static void BuildTrackerStart(Transform canvas)
        {
            var openSee = GameObject.Find("OpenSee").GetComponent<OpenSee.OpenSee>();
            var driver = GameObject.Find("Driver").GetComponent<OpenSeeVRMDriver>();
            var tracker = new GameObject("Tracker", typeof(OpenSeeLauncher), typeof(OpenSeeWebcamInfo), typeof(OpenSeeShowPoints));
            var launcher = tracker.GetComponent<OpenSeeLauncher>();
            launcher.openSee = openSee;
            // The path is joined with backslashes under the streaming assets folder.
            launcher.exePath = Application.streamingAssetsPath + "\\Binary\\facetracker.exe";
            // Inactive while the fields are set, so that its Awake sees them, as with a loaded scene.
            openSee.gameObject.SetActive(false);
            var network = openSee.gameObject.AddComponent<NetworkTracking>();
            network.openSee = openSee;
            openSee.gameObject.SetActive(true);

            var start = canvas.Find("StartScreen");
            var camera = Dropdown(start, "Camera");
            var mode = Dropdown(start, "Mode");
            var fps = Dropdown(start, "FPS");
            var model = Dropdown(start, "Model", Models);
            // The field starts with the listen address. onEndEdit passes the finished text to
            // SetIP, and the port field below does the same with SetPort.
            var ip = InputField(start, "IP", openSee.listenAddress);
            ip.onEndEdit.AddListener(network.SetIP);
            var port = InputField(start, "Port", openSee.listenPort.ToString());
            port.onEndEdit.AddListener(network.SetPort);
            var tuner = Button(start, "Tuner", "Run benchmark");
            var startButton = Button(start, "Start", "Start");

            var main = UI("Main", canvas, typeof(AliveWatch));
            // Main stays hidden until StartTracking switches to it.
            main.SetActive(false);
            var startTracking = startButton.gameObject.AddComponent<StartTracking>();
            startTracking.startScreen = start.gameObject;
            startTracking.mainScreen = main;
            startTracking.disableForToaster = new GameObject[0];
            startButton.onClick.AddListener(startTracking.OnClick);

            var options = tracker.AddComponent<SwitchTrackerOptions>();
            options.openSeeWebcamInfo = tracker.GetComponent<OpenSeeWebcamInfo>();
            options.openSeeLauncher = launcher;
            options.openSeeVRMDriver = driver;
            options.openSeeShowPoints = tracker.GetComponent<OpenSeeShowPoints>();
            options.startTracking = startTracking;
            options.cameraDropdown = camera;
            options.modeDropdown = mode;
            options.fpsDropdown = fps;
            options.modelDropdown = model;
            options.mode = mode.gameObject;
            options.fps = fps.gameObject;
            options.modelSelection = model.gameObject;
            options.tuner = tuner.gameObject;
            options.ip = ip.gameObject;
            options.port = port.gameObject;
            options.camName = ""; // as the engine keeps string fields of a scene
            SettingToggle(canvas.Find("Settings/Tracking"), "DisableWebcamFPSCap", "No webcam frame rate cap", false).onValueChanged.AddListener(options.SetDisableWebcamFPSCap);

            var watch = main.GetComponent<AliveWatch>();
            watch.openSee = openSee;
            watch.openSeeLauncher = launcher;
            watch.switchTrackerOptions = options;
            watch.alphaDilateCommandBuffer = Object.FindObjectOfType<AlphaDilateCommandBuffer>();
            // Four guardians are made in the order top, bottom, right, left, matching the edges
            // array.
            watch.guardians = new GameObject[4];
            string[] edges = { "EdgeTop", "EdgeBottom", "EdgeRight", "EdgeLeft" };
            for (int i = 0; i < 4; i++)
                (watch.guardians[i] = Label(main.transform, edges[i], "Your face is close to the camera's edge").gameObject).SetActive(false);
            watch.error = Label(main.transform, "TrackerError", "The face tracker is not running.").gameObject;
            watch.error.SetActive(false);

            var faceTracking = Toggle(main.transform, "FaceTracking", "Face tracking", true);
            var toggleFaceTracking = faceTracking.gameObject.AddComponent<ToggleFaceTracking>();
            toggleFaceTracking.aliveWatch = watch;
            toggleFaceTracking.switchTrackerOptions = options;
            toggleFaceTracking.cameraDropdown = camera;
            // RestartTracker sits on the face-tracking toggle's object. The restart button calls
            // it, and so do the setting listeners further down.
            var restart = faceTracking.gameObject.AddComponent<RestartTracker>();
            var restartButton = Button(main.transform, "Restart", "Restart tracker");
            restartButton.onClick.AddListener(restart.Restart);
            toggleFaceTracking.related = new[] { restartButton.gameObject };
            // Settings is looked up on each click, so it only has to exist under canvas when the
            // button is pressed.
            Button(main.transform, "OpenSettings", "Settings").onClick.AddListener(() => canvas.Find("Settings").gameObject.SetActive(true));
            startTracking.toggleFaceTracking = toggleFaceTracking;

            var benchmark = UI("Benchmark", canvas, typeof(PerformanceTuner));
            benchmark.SetActive(false);
            Label(benchmark.transform, "Text", "Measuring the tracker's speed...");
            var results = UI("BenchmarkResults", canvas, typeof(PerformanceResults));
            results.SetActive(false);
            var performanceResults = results.GetComponent<PerformanceResults>();
            // The {1} and {2} placeholders are left in place for PerformanceResults.
            performanceResults.recommendation = Text(results.transform, "Recommendation", "Recommended: {1} at {2} fps.");
            // There are seven lines, m0/f0 through m6/f6.
            performanceResults.results = Text(results.transform, "Results", "{m0}: {f0}\n{m1}: {f1}\n{m2}: {f2}\n{m3}: {f3}\n{m4}: {f4}\n{m5}: {f5}\n{m6}: {f6}");
            performanceResults.qualityDropdown = model;
            Button(results.transform, "Close", "Close").onClick.AddListener(() => results.SetActive(false));
            var tune = benchmark.GetComponent<PerformanceTuner>();
            tune.openSeeLauncher = launcher;
            tune.switchTrackerOptions = options;
            tune.performanceResults = performanceResults;
            tuner.onClick.AddListener(tune.RunBenchmark);

            var panel = canvas.Find("Settings/Tracking");
            var priority = Toggle(panel, "HighPriority", "High tracker priority");
            // The RetrieveToggleValue event is given the options' retrieve method. Each change
            // applies the setting and restarts the tracker only while Main is active, so changes
            // made on the start screen do not restart it.
            priority.gameObject.AddComponent<RetrieveToggleValue>().toggleValueProvider = new RetrieveToggleEvent();
            priority.GetComponent<RetrieveToggleValue>().toggleValueProvider.AddListener(options.RetrievePriority);
            priority.onValueChanged.AddListener(v => { options.SetPriority(v); if (main.activeSelf) restart.Restart(); });
            var blackmagic = Toggle(panel, "Blackmagic", "Blackmagic capture cards");
            blackmagic.gameObject.AddComponent<RetrieveToggleValue>().toggleValueProvider = new RetrieveToggleEvent();
            blackmagic.GetComponent<RetrieveToggleValue>().toggleValueProvider.AddListener(options.RetrieveBlackmagic);
            blackmagic.onValueChanged.AddListener(v => { options.SetBlackmagic(v); if (main.activeSelf) restart.Restart(); });
            var cameraCopy = Dropdown(panel, "Camera");
            cameraCopy.gameObject.AddComponent<RetrieveDropdownValue>().dropdownValueProvider = new RetrieveDropdownEvent();
            cameraCopy.GetComponent<RetrieveDropdownValue>().dropdownValueProvider.AddListener(options.RetrieveCameras);
            cameraCopy.onValueChanged.AddListener(v => { options.SetCamera(v); if (main.activeSelf) restart.Restart(); });

            // Link blinks and Smart wink both start on, and Smart wink is hidden at first.
            var linkBlinks = Toggle(panel, "LinkBlinks", "Link eye blinks", true);
            var smartWink = Toggle(panel, "SmartWink", "Smart wink", true);
            smartWink.gameObject.SetActive(false);
            var toggleLinkBlinks = linkBlinks.gameObject.AddComponent<ToggleLinkBlinks>();
            toggleLinkBlinks.openSeeVRMDriver = driver;
            toggleLinkBlinks.trackerOptions = options;
            toggleLinkBlinks.toggle = linkBlinks;
            toggleLinkBlinks.smartWink = smartWink;
            var autoBlink = Toggle(panel, "AutoBlink", "Automatic blinking").gameObject.AddComponent<ToggleAutoBlink>();
            autoBlink.openSeeVRMDriver = driver;
            autoBlink.toggleLinkBlinks = linkBlinks.gameObject;
            // BlinkSensitivity, BlinkSmoothing, SmoothAutoBlink, LookDownAdjustment and
            // LookDownCompensation must already exist under the tracking panel, because each
            // lookup's result is used at once.
            autoBlink.blinkSensitivity = panel.Find("BlinkSensitivity").gameObject;
            autoBlink.blinkSmoothing = panel.Find("BlinkSmoothing").gameObject;
            autoBlink.smoothAutoBlink = panel.Find("SmoothAutoBlink").gameObject;
            autoBlink.lookDownThreshold = panel.Find("LookDownAdjustment").gameObject;
            autoBlink.lookDownCompensation = panel.Find("LookDownCompensation").GetComponent<ToggleLookDownCompensation>();
        }
    }
}
