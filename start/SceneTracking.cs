/*
 * Builds the face-tracking part of the scene in code and wires it together. One OpenSee receiver
 * is created and handed to the head target, the VRM driver and the rate overlay, so all three
 * share that instance. The driver gets a look-target chain that hangs under the head target, plus
 * a default character without a mesh whose eye bones and expression proxy it is given. The
 * tracking settings are then built under the canvas, each control carrying a component bound to
 * the head target or the driver. The canvas must already hold "Settings/General/Drift" and
 * "Settings/Tracking".
 */
using UnityEngine;
using UnityEngine.UI;
using OpenSee;
using VRM;

namespace Start
{
    public static partial class SceneBuilder
    {
        /// <summary>The receiver, head target, driver, default character, rate overlay, calibrate button and tracking settings.</summary>
        static void BuildTracking(Transform canvas)
        {
            // This single receiver instance is what ikTarget, driver and the rate overlay are all
            // pointed at below.
            var openSee = new GameObject("OpenSee", typeof(OpenSee.OpenSee)).GetComponent<OpenSee.OpenSee>();
            var wrapper = new GameObject("IKTargetWrapper");
            // The head target sits under a wrapper object. With worldPositionStays false it keeps
            // its local pose relative to the wrapper instead of being offset to preserve its world
            // pose.
            var ikTarget = new GameObject("IKTarget", typeof(OpenSeeIKTarget)).GetComponent<OpenSeeIKTarget>();
            ikTarget.transform.SetParent(wrapper.transform, false);
            ikTarget.openSee = openSee;

            // Both components go on one object, and the early-update component is pointed at the
            // driver beside it.
            var driverObject = new GameObject("Driver", typeof(OpenSeeVRMDriver), typeof(OpenSeeVRMDriverEarlyUpdates));
            var driver = driverObject.GetComponent<OpenSeeVRMDriver>();
            driverObject.GetComponent<OpenSeeVRMDriverEarlyUpdates>().vrmDriver = driver;
            driver.openSee = openSee;
            var overdrive = new GameObject("LookOverdrive", typeof(LookTargetOverdrive));
            // Because the overdrive is parented under the head target, the look target follows
            // every head movement.
            overdrive.transform.SetParent(ikTarget.transform, false);
            overdrive.GetComponent<LookTargetOverdrive>().openSeeVRMDriver = driver;
            new GameObject("LookTarget").transform.SetParent(overdrive.transform, false);
            // The look target sits one unit ahead along the head target's local z. Find relies on
            // the child name given just above.
            overdrive.transform.Find("LookTarget").localPosition = new Vector3(0f, 0f, 1f);
            var watchKeys = new GameObject("WatchKeys", typeof(WatchKeys)).GetComponent<WatchKeys>();
            // This must come after driver exists, because BuildCharacter fills the driver's
            // expression proxy and eye fields.
            BuildCharacter(driver);

            var rate = UI("Rate", canvas, typeof(Text), typeof(RateMonitor));
            rate.GetComponent<RateMonitor>().openSee = openSee;
            // The calibrate button gets both the head target and the same WatchKeys instance
            // created above.
            var calibrate = Button(canvas, "Calibrate", "Calibrate").gameObject.AddComponent<SetCalibrate>();
            calibrate.openSeeIKTarget = ikTarget;
            calibrate.watchKeys = watchKeys;

            // Find returns null if the general settings panel has not been built yet, and
            // GetComponent on that null then throws.
            var drift = canvas.Find("Settings/General/Drift").GetComponent<Toggle>();
            var toggleDrift = drift.gameObject.AddComponent<ToggleDrift>();
            toggleDrift.openSeeIKTarget = ikTarget;
            drift.onValueChanged.AddListener(toggleDrift.SetDriftBack);

            var panel = canvas.Find("Settings/Tracking");
            // The first three sliders are bound to the head target. The nine from BlinkSensitivity
            // down are bound to the driver.
            Slider(panel, "Smooth", 0f, 0.95f, 0.5f).gameObject.AddComponent<SmoothAdjust>().openSeeIKTarget = ikTarget;
            Slider(panel, "TranslationScale", 0f, 2f, 1f).gameObject.AddComponent<TranslationAdjust>().openSeeIKTarget = ikTarget;
            Slider(panel, "DriftSpeed", 0f, 98f, 30f).gameObject.AddComponent<DriftSpeedAdjust>().openSeeIKTarget = ikTarget;
            Slider(panel, "BlinkSensitivity", 0f, 0.5f, 0.15f).gameObject.AddComponent<BlinkSensitivityAdjust>().openSeeVRMDriver = driver;
            Slider(panel, "BlinkSmoothing", 0f, 0.95f, 0.75f).gameObject.AddComponent<BlinkSmoothing>().openSeeVRMDriver = driver;
            Slider(panel, "GazeSensitivity", 0f, 1f, 0.3f).gameObject.AddComponent<GazeSensitivityAdjust>().openSeeVRMDriver = driver;
            Slider(panel, "GazeStrength", 0f, 5f, 2.5f).gameObject.AddComponent<GazeStrengthAdjust>().openSeeVRMDriver = driver;
            Slider(panel, "LookDownAdjustment", 0f, 1f, 0.5f).gameObject.AddComponent<LookDownAdjust>().openSeeVRMDriver = driver;
            Slider(panel, "MouthSensitivity", 0f, 1f, 0.8f).gameObject.AddComponent<MouthSensitivityAdjust>().openSeeVRMDriver = driver;
            Slider(panel, "MouthSmoothing", 0f, 0.95f, 0.6f).gameObject.AddComponent<MouthSmoothingAdjust>().openSeeVRMDriver = driver;
            Slider(panel, "EyebrowStrength", 0f, 2f, 1f).gameObject.AddComponent<EyebrowStrengthAdjust>().openSeeVRMDriver = driver;
            Slider(panel, "EyebrowSensitivity", 0f, 2f, 1f).gameObject.AddComponent<EyebrowSensitivityAdjust>().openSeeVRMDriver = driver;

            // OffsetSliders sits on the panel itself. The enable toggle and the three offset
            // sliders below reach it only through their listeners.
            var offsets = panel.gameObject.AddComponent<OffsetSliders>();
            offsets.vrmDriver = driver;
            offsets.ikTarget = ikTarget;
            var offsetsOn = Toggle(panel, "Offsets", "Gaze and eyebrow offsets", true);
            var offsetsSetting = offsetsOn.gameObject.AddComponent<SettingToggle>();
            offsetsSetting.settingName = "Offsets";
            // This default matches the true that the toggle itself is created with.
            offsetsSetting.defaultValue = true;
            offsetsOn.onValueChanged.AddListener(offsets.SetEnabled);
            OffsetSlider(panel, "GazeOffsetX").onValueChanged.AddListener(offsets.SetGazeX);
            OffsetSlider(panel, "GazeOffsetY").onValueChanged.AddListener(offsets.SetGazeY);
            OffsetSlider(panel, "EyebrowOffset").onValueChanged.AddListener(offsets.SetEyebrow);

            var lookDown = Toggle(panel, "LookDownCompensation", "Look down compensation", true);
            // The dropdown and the smooth-blink toggle are made before the compensation component,
            // so that it can hold references to both.
            var lookDownType = Dropdown(panel, "LookDownType", "Keep eyes open", "Blink automatically");
            var smoothBlink = Toggle(panel, "SmoothAutoBlink", "Smooth automatic blinking", true);
            smoothBlink.gameObject.AddComponent<ToggleSmoothAutoBlink>().openSeeVRMDriver = driver;
            var compensation = lookDown.gameObject.AddComponent<ToggleLookDownCompensation>();
            compensation.openSeeVRMDriver = driver;
            compensation.dropdown = lookDownType;
            compensation.smoothAutoBlink = smoothBlink.gameObject;
        }

        /// <summary>
        /// Builds an offset slider whose saved setting uses the slider's own name as its key, for
        /// example "GazeOffsetX". The setting default of 1 equals the slider's last argument.
        /// </summary>
        static Slider OffsetSlider(Transform panel, string name)
        {
            var slider = Slider(panel, name, 0f, 2f, 1f);
            var setting = slider.gameObject.AddComponent<SettingSlider>();
            setting.settingName = name;
            setting.defaultValue = 1f;
            return slider;
        }

        /// <summary>
        /// Each row holds a bone name, its parent's name (empty for the root) and a local offset as
        /// "x y z". Parents come before their children, because BuildCharacter looks each parent up
        /// as it goes. Names must be HumanBodyBones names. Example: Head ends up at y = 1 + 0.1 +
        /// 0.15 + 0.25 + 0.1 = 1.6 above the character, and LeftEye at (-0.03, 1.67, 0.08).
        /// </summary>
        static readonly string[][] Skeleton =
        {
            new[] { "Hips", "", "0 1 0" }, new[] { "Spine", "Hips", "0 0.1 0" }, new[] { "Chest", "Spine", "0 0.15 0" },
            new[] { "Neck", "Chest", "0 0.25 0" }, new[] { "Head", "Neck", "0 0.1 0" }, new[] { "Jaw", "Head", "0 0.02 0.05" },
            new[] { "LeftEye", "Head", "-0.03 0.07 0.08" }, new[] { "RightEye", "Head", "0.03 0.07 0.08" },
            new[] { "LeftShoulder", "Chest", "-0.05 0.2 0" }, new[] { "LeftUpperArm", "LeftShoulder", "-0.1 0 0" },
            new[] { "LeftLowerArm", "LeftUpperArm", "-0.25 0 0" }, new[] { "LeftHand", "LeftLowerArm", "-0.25 0 0" },
            new[] { "RightShoulder", "Chest", "0.05 0.2 0" }, new[] { "RightUpperArm", "RightShoulder", "0.1 0 0" },
            new[] { "RightLowerArm", "RightUpperArm", "0.25 0 0" }, new[] { "RightHand", "RightLowerArm", "0.25 0 0" },
            new[] { "LeftUpperLeg", "Hips", "-0.1 -0.05 0" }, new[] { "LeftLowerLeg", "LeftUpperLeg", "0 -0.42 0" },
            new[] { "LeftFoot", "LeftLowerLeg", "0 -0.42 0" }, new[] { "LeftToes", "LeftFoot", "0 -0.05 0.1" },
            new[] { "RightUpperLeg", "Hips", "0.1 -0.05 0" }, new[] { "RightLowerLeg", "RightUpperLeg", "0 -0.42 0" },
            new[] { "RightFoot", "RightLowerLeg", "0 -0.42 0" }, new[] { "RightToes", "RightFoot", "0 -0.05 0.1" },
        };

        /// <summary>
        /// These clips are added with the Unknown preset, so they are told apart only by name.
        /// </summary>
        static readonly string[] ExtraClips = { "Surprised", "BrowInnerUp", "BrowDownLeft", "BrowDownRight" };

        /// <summary>The default character: a humanoid skeleton with its bone map and the standard expressions, no mesh.</summary>
        static void BuildCharacter(OpenSeeVRMDriver driver)
        {
            var character = new GameObject("Character", typeof(Animator), typeof(VRMBlendShapeProxy));
            var avatar = new Avatar();
            foreach (var bone in Skeleton)
            {
                // Transform.Find only matches a bare name among direct children, so the full slash
                // path from PathOf is needed to reach nested parents.
                var parent = bone[1] == "" ? character.transform : character.transform.Find(PathOf(bone[1]));
                var t = new GameObject(bone[0]).transform;
                t.SetParent(parent, false);
                // The invariant culture makes "0.15" parse the same on systems whose decimal
                // separator is a comma. A double space would give an empty part, and float.Parse
                // would throw on it.
                var p = System.Array.ConvertAll(bone[2].Split(' '), v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture));
                t.localPosition = new Vector3(p[0], p[1], p[2]);
                // Enum.Parse throws on a row name that is not a HumanBodyBones member.
                avatar.boneNames[(HumanBodyBones)System.Enum.Parse(typeof(HumanBodyBones), bone[0])] = bone[0];
            }
            // The avatar is assigned before the eye bones are looked up through this Animator
            // below.
            character.GetComponent<Animator>().avatar = avatar;

            var clips = ScriptableObject.CreateInstance<BlendShapeAvatar>();
            // One clip per preset except Unknown, named after the preset.
            foreach (BlendShapePreset preset in System.Enum.GetValues(typeof(BlendShapePreset)))
                if (preset != BlendShapePreset.Unknown)
                    clips.Clips.Add(Clip(preset.ToString(), preset));
            foreach (var name in ExtraClips)
                clips.Clips.Add(Clip(name, BlendShapePreset.Unknown));
            var proxy = character.GetComponent<VRMBlendShapeProxy>();
            proxy.BlendShapeAvatar = clips;

            var animator = character.GetComponent<Animator>();
            driver.vrmBlendShapeProxy = proxy;
            driver.leftEye = animator.GetBoneTransform(HumanBodyBones.LeftEye);
            driver.rightEye = animator.GetBoneTransform(HumanBodyBones.RightEye);
            driver.gazeFactor = new Vector2(5f, 10f);
        }

        /// <summary>
        /// Builds the slash path of a bone below the character by walking parent names up to the
        /// root row. Example: "LeftHand" gives
        /// "Hips/Spine/Chest/LeftShoulder/LeftUpperArm/LeftLowerArm/LeftHand". A name that is not
        /// in Skeleton comes back unchanged.
        /// </summary>
        static string PathOf(string bone)
        {
            foreach (var b in Skeleton)
                if (b[0] == bone)
                    return b[1] == "" ? bone : PathOf(b[1]) + "/" + bone;
            return bone;
        }

        static BlendShapeClip Clip(string name, BlendShapePreset preset)
        {
            var clip = ScriptableObject.CreateInstance<BlendShapeClip>();
            clip.name = name;
            // The asset name and the blend-shape name are the same string.
            clip.BlendShapeName = name;
            clip.Preset = preset;
            return clip;
        }
    }
}
