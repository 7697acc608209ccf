/*
 * Builds the camera, capture-mode, frame-rate and tracking-model dropdowns from the detected
 * webcams and turns the user's picks into command-line options on the OpenSee launcher. Picks
 * cascade: a camera change rebuilds the mode list, a mode change rebuilds the fps list, and the
 * fps change calls ApplySettings, which writes every launcher option. The selection also lives in
 * camIndex and camName, so each time the camera list is rebuilt the same entry can be found again
 * by index or by name. Choices are saved through VSFConfig, with per-camera keys built from a hash
 * of the camera's shown name. Benchmark results passed to SetOptimized set the recommended frame
 * rate and the thread count for each model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using TMPro;
using OpenSee;
using VSeeFace;

/// Changes the settings in OpenSeeLauncher for cameras.
public class SwitchTrackerOptions : MonoBehaviour, ILocalizedString
{
    /// Set in the inspector
    public OpenSeeWebcamInfo openSeeWebcamInfo;
    /// Set in the inspector
    public OpenSeeLauncher openSeeLauncher;
    /// Set in the inspector
    public OpenSeeVRMDriver openSeeVRMDriver;
    /// Set in the inspector
    public OpenSeeShowPoints openSeeShowPoints;
    /// Set in the inspector
    public StartTracking startTracking;
    /// Set in the inspector for the camera selection
    public Dropdown cameraDropdown;
    /// Set in the inspector for the available camera modes
    public Dropdown modeDropdown;
    /// Set in the inspector for the FPS of the camera
    public Dropdown fpsDropdown;
    /// Set in the inspector for the model number
    public Dropdown modelDropdown;

    /// Set in the inspector
    public GameObject mode;
    /// Set in the inspector
    public GameObject fps;
    /// Set in the inspector
    public GameObject tuner;
    /// Set in the inspector
    public GameObject ip;
    /// Set in the inspector
    public GameObject port;
    /// Set in the inspector
    public GameObject modelSelection;
    /// Set in the inspector
    public RetrieveDropdownValue generalDropdown;

    /// <summary>
    /// Thread count sent as --max-threads; ApplySettings takes it from modelThreads for the current
    /// model, or 4 when that model has no benchmark entry.
    /// </summary>
    public int         threads = 1;
    /// Recommended tracking frame rate
    public int         recommendedFps = 24;
    /// <summary>
    /// Timestamp of the last SetOptimized run, or -1 if none is stored. A camera's saved fps that
    /// is older than this is replaced by recommendedFps.
    /// </summary>
    public long        recommendedFpsTime = -1;
    /// Setting whether OSF network tracking is on or not.
    public bool        networkTracking;
    /// Setting whether the camera fps cap is disabled or not
    public bool disableFpsCap;

    /// <summary>
    /// Warning colour for dropdown captions when a mode or frame rate is low but still usable; red
    /// marks the worse cases.
    /// </summary>
    Color orange = new Color(1f, 0.64f, 0f, 1f);

    /// <summary>
    /// Index into openSeeWebcamInfo.cameras, so it is the dropdown index minus cameraOffset. It is
    /// -1 when the placeholder or the network entry is selected.
    /// </summary>
    public int camIndex;
    public string camName;
    /// <summary>
    /// Capture mode chosen in the mode dropdown; ApplySettings reads its width, height and id for
    /// -W, -H and -D.
    /// </summary>
    public OpenSeeWebcamCapability selectedCaps;
    public int modeValue;
    /// <summary>
    /// Frame rate taken from fpsList at the fps dropdown's index.
    /// </summary>
    public int fpsValue;
    /// <summary>
    /// Model number sent as --model, always 4 minus the model dropdown index: index 1 gives 3,
    /// index 5 gives -1.
    /// </summary>
    public int modelValue;

    /// <summary>
    /// Best thread count per model number. Benchmark slot i is stored under key 3 - i, so slots 0
    /// to 4 fill keys 3 down to -1.
    /// </summary>
    Dictionary<int, int> modelThreads;
    bool initialized;
    /// <summary>
    /// Hash of the selected camera's shown name, used as a suffix for the CameraCapability,
    /// CameraFPS and CameraFPSTime keys.
    /// </summary>
    string cameraHash;
    /// <summary>
    /// Frame rates in the same descending order as the fps dropdown options, so a dropdown index
    /// maps directly to a rate.
    /// </summary>
    List<int> fpsList;
    /// <summary>
    /// Number of entries before the first camera: index 0 is the placeholder. The OpenSeeFace
    /// network entry always comes after the cameras as the last option.
    /// </summary>
    private int cameraOffset = 1;
    bool priority;
    bool blackmagicEnabled;

    /// <summary>
    /// Initialize also runs CameraDropdownValueChanged at its end, so the camera handler runs a
    /// second time on the first frame.
    /// </summary>
    void Start() {
        Initialize();
        CameraDropdownValueChanged();
    }

    /// Refreshes the camera list
    void RefreshCamList() {
        // The stored Blackmagic setting is false only while the webcam list is re-read, and is
        // then put back to the in-memory flag.
        VSFConfig.SetConfig("Blackmagic", false);
        openSeeWebcamInfo.Initialize(blackmagicEnabled);
        VSFConfig.SetConfig("Blackmagic", blackmagicEnabled);
        // Names that repeat get a counter: two cameras named "USB" show as "USB" and "USB (2)".
        // Blackmagic devices get their prefix first, so the check runs on the prefixed name.
        HashSet<string> addedCams = new HashSet<string>();

        // The old index is kept so it can be put back after the list is rebuilt. It is restored by
        // position, not by name; RefreshCamSelection then re-matches by name.
        int cameraValue = cameraDropdown.value;
        cameraDropdown.ClearOptions();
        Dropdown.OptionData option = new Dropdown.OptionData();
        option.text = Localizer.localizer.Get("[Choose your camera here]");
        cameraDropdown.options.Add(option);
        foreach (OpenSeeWebcam camData in openSeeWebcamInfo.cameras) {
            string name = camData.name;
            if (camData.type == OpenSeeWebcamType.Blackmagic) {
                name = "Blackmagic: " + camData.name;
            }
            string cam = name;
            if (addedCams.Contains(cam)) {
                int index = 2;
                cam = name + " (" + index + ")";
                while (addedCams.Contains(cam)) {
                    index++;
                    cam = name + " (" + index + ")";
                }
            }
            option = new Dropdown.OptionData();
            option.text = cam;
            cameraDropdown.options.Add(option);
            addedCams.Add(cam);
        }
        option = new Dropdown.OptionData();
        option.text = Localizer.localizer.Get("[OpenSeeFace tracking]");
        cameraDropdown.options.Add(option);

        cameraDropdown.SetValue(cameraValue);
        cameraDropdown.RefreshShownValue();
    }

    /// <summary>
    /// Reselects a camera after the list is rebuilt. It uses the saved config when fromConfig is
    /// true, and camIndex and camName otherwise. If neither the index nor the name matches, the
    /// index that RefreshCamList restored stays.
    /// </summary>
    void RefreshCamSelection(bool fromConfig = true) {
        string textCamera = VSFConfig.GetConfig("Camera", "");
        string cameraName = VSFConfig.GetConfig("CameraName", "");
        if (!fromConfig) {
            textCamera = camIndex.ToString();
            cameraName = camName;
        }
        RefreshCamList();

        int valueCamera;
        // The saved index is used only if the entry at that position still has the saved name.
        // Index -1 (placeholder or network) fails the >= 0 check and goes to the name search.
        if (textCamera != "" && int.TryParse(textCamera, out valueCamera) && valueCamera >= 0 && valueCamera < cameraDropdown.options.Count - cameraOffset && cameraDropdown.options[valueCamera + cameraOffset].text.Trim() == cameraName.Trim()) {
            cameraDropdown.value = valueCamera + cameraOffset;
        } else if (cameraName != "") {
            // Starts at cameraOffset to skip the placeholder. The network entry is matched by its
            // unlocalized key because its shown text is localized.
            for (int idx = cameraOffset; idx < cameraDropdown.options.Count; idx++) {

                if (cameraDropdown.options[idx].text.Trim() == cameraName.Trim() ||
                    (idx == cameraDropdown.options.Count - cameraOffset &&
                     cameraName == "[OpenSeeFace tracking]")) {
                    cameraDropdown.value = idx;
                    break;
                }
            }
        }

        cameraDropdown.RefreshShownValue();
    }

    public void SetDisableWebcamFPSCap(bool v) {
        disableFpsCap = v;
    }


    /// <summary>
    /// One-time setup guarded by initialized. It loads the saved settings, selects the saved camera
    /// and model, and then wires the dropdown listeners.
    /// </summary>
    void Initialize() {
        if (initialized) {
            return;
        }
        initialized = true;
        
        blackmagicEnabled = VSFConfig.GetConfig("Blackmagic", false);
        
        // The highest frame rate accepted for a stored recommendation: 30, or 360 when the webcam
        // fps cap is disabled.
        int fpsCap = 30;
        if (VSFConfig.GetConfig("DisableWebcamFPSCap", false)) {
            fpsCap = 360;
            disableFpsCap = true;
        }


        modelThreads = new Dictionary<int, int>();
        // Only thread counts from 2 to 4 are loaded; other values leave the model without an
        // entry, so ApplySettings falls back to 4 threads.
        for (int model = 0; model < 5; model++) {
            string mtData = VSFConfig.GetConfig("BestModelThreads" + model, "");
            if (mtData != "" && Int32.TryParse(mtData, out int mtValue) && mtValue > 1 && mtValue < 5) {
                modelThreads[3 - model] = mtValue;
            }
        }
        string fpsData = VSFConfig.GetConfig("RecommendedFPS", "");
        // A stored recommendation is used only if it is from 4 to fpsCap; otherwise recommendedFps
        // stays at 24.
        if (fpsData != "" && Int32.TryParse(fpsData, out int fpsValue) && fpsValue > 3 && fpsValue <= fpsCap) {
            recommendedFps = fpsValue;
        }
        string fpsTimeData = VSFConfig.GetConfig("RecommendedFPSTime", "");
        if (fpsTimeData != "" && Int64.TryParse(fpsTimeData, out long fpsTimeValue)) {
            recommendedFpsTime = fpsTimeValue;
        }
        string priorityData = VSFConfig.GetConfig("HighPriority", "");
        priority = false;
        if (priorityData == "1") {
            priority = true;
        }

        // Runs before the listeners are added, so choosing the saved camera here does not start
        // the handler chain.
        RefreshCamSelection();

        string syntheticGazeData = VSFConfig.GetConfig("SyntheticGaze", "");
        openSeeVRMDriver.gazeTracking = true;
        if (syntheticGazeData != "" && Int32.TryParse(syntheticGazeData, out int syntheticGazeValue) && syntheticGazeValue != 0) {
            openSeeVRMDriver.gazeTracking = false;
        }
        string modelData = VSFConfig.GetConfig("Model", "");
        // The stored model (from -1 to 6) is the dropdown index minus 1, so it maps back to index
        // 0 to 7. When nothing valid is stored, index 1 is used, which gives model 3.
        if (modelData != "" && Int32.TryParse(modelData, out int modelValue) && modelValue >= -1 && modelValue <= 6) {
            modelDropdown.value = 1 + modelValue;
        } else {
            modelDropdown.value = 1;
        }
        this.modelValue = 4 - modelDropdown.value;

        modelDropdown.RefreshShownValue();

        // The listeners are added only after the values above are set, so those assignments don't
        // run the handlers or write the config back.
        cameraDropdown.onValueChanged.AddListener(delegate {
            CameraDropdownValueChanged();
        });
        modeDropdown.onValueChanged.AddListener(delegate {
            ModeDropdownValueChanged();
        });
        fpsDropdown.onValueChanged.AddListener(delegate {
            FpsDropdownValueChanged();
        });
        modelDropdown.onValueChanged.AddListener(delegate {
            ModelDropdownValueChanged();
        });
        CameraDropdownValueChanged();
    }

    /// <summary>
    /// The index comes from the general dropdown, which has no placeholder, so it is used as
    /// camIndex directly. The camera dropdown is then matched to it by name.
    /// </summary>
    public void SetCamera(int index) {
        camName = generalDropdown.GetComponent<Dropdown>().options[index].text;
        camIndex = index;
        RefreshCamSelection(false);
        CameraDropdownValueChanged();
        RetrieveCameras(generalDropdown);
    }

    /// <summary>
    /// Copies the camera entries to a dropdown elsewhere and selects the same camera there. The
    /// placeholder gives -1 and the network entry gives the camera count.
    /// </summary>
    public void RetrieveCameras(RetrieveDropdownValue dropdown) {
        RefreshCamSelection(false);
        generalDropdown = dropdown;
        // With one placeholder first and the network entry last, Count - 2 is the number of real
        // cameras.
        generalDropdown.CopyOptions(cameraDropdown, cameraOffset, cameraDropdown.options.Count - 2);
        generalDropdown.SetValue(cameraDropdown.value - cameraOffset);
    }

    /// <summary>
    /// Applies a benchmark result. The frame rate is capped at 24, and model and thread counts are
    /// stored for each of the five benchmark slots. bestResults must have at least five entries.
    /// </summary>
    public void SetOptimized(int optimalFps, int optimalModel, Tuple<float, int>[] bestResults) {
        optimalFps = Math.Min(24, optimalFps);
        Debug.Log("Recommended frame rate: " + optimalFps + " Model: " + (3 - optimalModel));
        // Dropdown index 1 + optimalModel gives modelValue 3 - optimalModel, the same number as
        // the log line. The dropdown is left alone only when optimalModel is 0 and index 0 is
        // already selected.
        if (optimalModel != 0 || modelDropdown.value != 0) {
            modelDropdown.value = 1 + optimalModel;
        }
        for (int i = 0; i < 5; i++) {
            modelThreads[3 - i] = bestResults[i].Item2;
            VSFConfig.SetConfig("BestModelThreads" + i, bestResults[i].Item2);
        }

        recommendedFps = optimalFps;
        recommendedFpsTime = Utility.GetTimestamp();

        VSFConfig.SetConfig("RecommendedFPS", recommendedFps);
        VSFConfig.SetConfig("RecommendedFPSTime", recommendedFpsTime);

        // fpsList is in descending order, so the search goes from the slowest rate upward and
        // stops at the first rate above the optimum. It picks the highest rate that is not above
        // it. With rates from 30 down to 4 and an optimum of 24, it ends at index 6. If every rate
        // is higher, the slowest one is picked.
        if (fpsList != null) {
            int fpsIndex = fpsList.Count - 1;
            for (int i = fpsList.Count - 1; i >= 0; i--) {
                if (fpsList[i] <= optimalFps) {
                    fpsIndex = i;
                } else {
                    break;
                }
            }
            fpsDropdown.value = fpsIndex;
        }

        ApplySettings();
    }

    /// <summary>
    /// Sends --priority 3 to the tracker and raises this process to AboveNormal when priority is
    /// on. When it is off, the option is removed and the process goes back to Normal.
    /// </summary>
    void ApplyPriority() {
        if (priority) {
            openSeeLauncher.SetOption("--priority", "3");
            using (Process p = Process.GetCurrentProcess()) {
                p.PriorityClass = ProcessPriorityClass.AboveNormal;
            }
        } else {
            openSeeLauncher.UnsetOption("--priority");
            using (Process p = Process.GetCurrentProcess()) {
                p.PriorityClass = ProcessPriorityClass.Normal;
            }
        }
    }

    public void SetPriority(bool priority) {
        this.priority = priority;
        VSFConfig.SetConfig("HighPriority", priority);
        ApplySettings();
    }

    public void RetrievePriority(RetrieveToggleValue toggle) {
        toggle.SetValue(priority);
    }

    /// <summary>
    /// Enabling Blackmagic re-reads the devices with it on. ApplySettings then rebuilds the camera
    /// list and re-matches the selection by name.
    /// </summary>
    public void SetBlackmagic(bool blackmagic) {
        blackmagicEnabled = blackmagic;
        if (blackmagicEnabled) {
            openSeeWebcamInfo.Initialize(true);
        }
        VSFConfig.SetConfig("Blackmagic", blackmagicEnabled);
        ApplySettings();
    }

    public void RetrieveBlackmagic(RetrieveToggleValue toggle) {
        toggle.SetValue(blackmagicEnabled);
    }

    /// <summary>
    /// Writes all launcher options from the current state. It first rebuilds the camera list and
    /// reselects the entry for camIndex and camName, so the dropdown matches what is sent.
    /// </summary>
    public void ApplySettings() {
        RefreshCamSelection(false);
        openSeeLauncher.cameraIndex = camIndex;
        openSeeLauncher.SetOption("-W", selectedCaps.minCX.ToString());
        openSeeLauncher.SetOption("-H", selectedCaps.minCY.ToString());
        openSeeLauncher.SetOption("-F", fpsValue.ToString());
        openSeeLauncher.SetOption("-D", selectedCaps.id.ToString());
        if (blackmagicEnabled) {
            openSeeLauncher.SetOption("--blackmagic", "1");
        } else {
            openSeeLauncher.UnsetOption("--blackmagic");
        }
        ApplyPriority();

        // Uses the benchmarked thread count for the current model, or 4 when that model was never
        // benchmarked.
        if (modelThreads.ContainsKey(modelValue)) {
            threads = modelThreads[modelValue];
        } else {
            threads = 4;
        }
        openSeeLauncher.SetOption("--max-threads", threads.ToString());
        openSeeLauncher.SetOption("--model", modelValue.ToString());
        // Model -1 on a local camera turns gaze tracking off, switches the driver and point
        // display to 30 points, and hides the objects listed in startTracking.disableForToaster.
        // Network tracking skips this even with model -1.
        if (modelValue == -1 && !networkTracking) {
            openSeeLauncher.SetOption("--gaze-tracking", "0");
            openSeeVRMDriver.only30Points = true;
            openSeeShowPoints.only30Points = true;
            if (startTracking.disableForToaster != null) {
                foreach (var go in startTracking.disableForToaster) {
                    go.SetActive(false);
                }
            }
        } else {
            if (openSeeVRMDriver.gazeTracking) {
                openSeeLauncher.SetOption("--gaze-tracking", "1");
            } else {
                openSeeLauncher.SetOption("--gaze-tracking", "0");
            }
            openSeeVRMDriver.only30Points = false;
            openSeeShowPoints.only30Points = false;
        }
		// Extra tracker arguments are read from config on every apply, so a changed value takes
		// effect the next time settings are applied.
		openSeeLauncher.extraOptions = VSFConfig.GetConfig("TrackerCommandlineExtraOptions", "");
    }

    /// <summary>
    /// Dropdown index v gives model 4 - v and is stored as v - 1, which Initialize turns back into
    /// v. Example: v = 5 gives model -1, stored as 4.
    /// </summary>
    public void ModelDropdownValueChanged() {
        modelValue = 4 - modelDropdown.value;
        VSFConfig.SetConfig("Model", modelDropdown.value - 1);
        ApplySettings();
    }

    /// <summary>
    /// Caption colour: black at 12 fps or more, orange from 8 to 11, red below 8.
    /// </summary>
    public void FpsDropdownValueChanged() {
        fpsValue = fpsList[fpsDropdown.value];
        fpsDropdown.captionText.color = Color.black;
        if (fpsValue < 12) {
            fpsDropdown.captionText.color = orange;
        }
        if (fpsValue < 8) {
            fpsDropdown.captionText.color = Color.red;
        }
        // The fps is saved for each camera with a timestamp. ModeDropdownValueChanged compares
        // that timestamp with recommendedFpsTime to decide whether the saved value still applies.
        VSFConfig.SetConfig("CameraFPS"+cameraHash, fpsValue);
        VSFConfig.SetConfig("CameraFPSTime"+cameraHash, Utility.GetTimestamp());
        ApplySettings();
    }

    /// <summary>
    /// Applies the chosen capture mode, colours the caption by quality, and rebuilds the fps list
    /// from the mode's highest rate down to 4. It then hands off to FpsDropdownValueChanged.
    /// </summary>
    public void ModeDropdownValueChanged() {
        modeValue = modeDropdown.value;
        modeDropdown.captionText.color = Color.black;
        VSFConfig.SetConfig("CameraCapability"+cameraHash, modeValue);
        
        selectedCaps = openSeeWebcamInfo.cameras[camIndex].GetCapabilityByPrettyIndex(modeValue);
        // The highest rate is 10000000 divided by minInterval, capped at 30, or at 360 with the
        // cap disabled. Example: minInterval 333333 gives 30.
        int maxFps = Math.Min(30, 10000000 / selectedCaps.minInterval);
        if (disableFpsCap) {
            maxFps = Math.Min(360, 10000000 / selectedCaps.minInterval);
        }
        int fps = Math.Min(recommendedFps, maxFps);
        // Checks run from mild to severe, so a later red overrides an earlier orange. 1280×720
        // (921600 pixels) stays black, 640×480 (307200) turns orange, and 320×240 (76800) turns
        // red.
        if (selectedCaps.minCX*selectedCaps.minCY < 850000) {
            modeDropdown.captionText.color = orange;
        }
        if (maxFps < 12) {
            modeDropdown.captionText.color = orange;
        }
        if (selectedCaps.minCX*selectedCaps.minCY < 300000) {
            modeDropdown.captionText.color = Color.red;
        }
        if (maxFps < 8) {
            modeDropdown.captionText.color = Color.red;
        }
        if (modeValue < 1) {
            modeDropdown.captionText.color = Color.red;
        }

        // Reset fps setting if it has been a while since value was last set
        string lastFpsValue = VSFConfig.GetConfig("CameraFPS"+cameraHash, "");
        if (lastFpsValue != "" && Int32.TryParse(lastFpsValue, out int lastFpsValueInt) && lastFpsValueInt >= 4) {
            fps = Math.Min(lastFpsValueInt, maxFps);
        }
        string lastFpsTime = VSFConfig.GetConfig("CameraFPSTime"+cameraHash, "0");
        // The default time of "0" is not below the initial recommendedFpsTime of -1, so the saved
        // fps is kept until a benchmark has run.
        if (lastFpsTime != "" && Int64.TryParse(lastFpsTime, out long lastFpsTimeLong) && lastFpsTimeLong < recommendedFpsTime) {
            fps = Math.Min(recommendedFps, maxFps);
        }

        // The list is filled from maxFps down to 4 and the entry equal to fps is selected.
        // Example: maxFps 30 and fps 24 select index 6. If no entry matches, index 0 (the highest
        // rate) is selected.
        fpsList = new List<int>();
        fpsDropdown.ClearOptions();
        int originalFps = fps;
        int selectedIndex = 0;
        for (int tfps = maxFps; tfps >= 4; tfps--) {
            Dropdown.OptionData option = new Dropdown.OptionData();
            option.text = tfps.ToString()+" fps";
            if (tfps == originalFps) {
                selectedIndex = fpsDropdown.options.Count;
            }
            fpsDropdown.options.Add(option);
            fpsList.Add(tfps);
        }
        fpsDropdown.SetValue(selectedIndex);
        fpsDropdown.RefreshShownValue();
        // Called directly so fpsValue, the saved per-camera fps and the launcher options follow
        // the rebuilt list.
        FpsDropdownValueChanged();
    }

    // Called whenever the user selects another camera
    public void CameraDropdownValueChanged() {
        // Makes sure the one-time setup has run even if this is called before Start.
        Initialize();
        if (cameraDropdown.value >= cameraOffset) {
            // The index and name are saved only when a real entry is chosen. The network entry is
            // saved under its unlocalized key so it can be found after a language change.
            VSFConfig.SetConfig("Camera", cameraDropdown.value - cameraOffset);
            if (cameraDropdown.value == cameraDropdown.options.Count - cameraOffset){
                VSFConfig.SetConfig("CameraName", "[OpenSeeFace tracking]");
            } else {
                VSFConfig.SetConfig("CameraName", cameraDropdown.options[cameraDropdown.value].text);
            }
        }
        networkTracking = false;
        cameraDropdown.captionText.color = Color.black;
        // The last entry is network tracking. The capture controls are hidden, the ip and port
        // fields are shown, and no local camera is used.
        if (cameraDropdown.value == cameraDropdown.options.Count - 1) {
            // OSF networktracking selected
            if (mode != null) mode.SetActive(false);
            if (fps != null)  fps.SetActive(false);
            if (modelSelection != null)
                modelSelection.SetActive(false);
            if (tuner != null)
                tuner.SetActive(false);
            if (ip != null)   ip.SetActive(true);
            if (port != null) port.SetActive(true);
            camIndex = -1;
            camName = "[OpenSeeFace tracking]";
            networkTracking = true;
        } else if (cameraDropdown.value < cameraOffset) {
            // No webcam selected
            if (mode != null) mode.SetActive(false);
            if (fps != null)  fps.SetActive(false);
            if (modelSelection != null)
                modelSelection.SetActive(false);
            if (tuner != null)
                tuner.SetActive(false);
            if (ip != null)   ip.SetActive(false);
            if (port != null) port.SetActive(false);
            camIndex = -1;
            camName = "";
            cameraDropdown.captionText.color = Color.red;
        } else {
            // Webcam selected
            // Hash the webcam name in case webcams can change positions
            cameraHash = Utility.HashString(cameraDropdown.options[cameraDropdown.value].text);
            string lastModeValue = VSFConfig.GetConfig("CameraCapability" + cameraHash, "");
            camIndex = cameraDropdown.value - cameraOffset;
            camName = cameraDropdown.options[cameraDropdown.value].text;
            modeValue = 0;
            // A saved mode index is used only if it is within this camera's current mode list;
            // otherwise the first mode is used.
            if (lastModeValue != "" && Int32.TryParse(lastModeValue, out int lastModeValueInt) && lastModeValueInt >= 0 && lastModeValueInt < openSeeWebcamInfo.cameras[camIndex].prettyCaps.Count) {
                modeValue = lastModeValueInt;
            }

            modeDropdown.ClearOptions();
            foreach (string pretty in openSeeWebcamInfo.cameras[camIndex].prettyCaps) {
                Dropdown.OptionData option = new Dropdown.OptionData();
                // MJPEG modes get a localized "Slow" note, and the "Default settings" entry is
                // shown in localized text.
                option.text = pretty.Replace("MJPEG", "MJPEG, "+Localizer.localizer.Get("Slow"));
                if (option.text == "Default settings") {
                    option.text = Localizer.localizer.Get("Camera defaults");
                }
                modeDropdown.options.Add(option);
            }
            modeDropdown.SetValue(modeValue);
            modeDropdown.RefreshShownValue();
            // Starts the chain from mode to fps to ApplySettings for the newly chosen camera.
            ModeDropdownValueChanged();

            if (mode != null) mode.SetActive(true);
            if (fps != null)  fps.SetActive(true);
            if (modelSelection != null)
                modelSelection.SetActive(true);

            if (tuner != null)
                tuner.SetActive(true);
            if (ip != null)   ip.SetActive(false);
            if (port != null) port.SetActive(false);
        }
    }
    /// <summary>
    /// Rebuilds the list so the placeholder and network texts appear in the new language, keeping
    /// the current selection through camIndex and camName.
    /// </summary>
    public void UpdateLocalizedString() {
        RefreshCamSelection(false);
        CameraDropdownValueChanged();
    }
}
