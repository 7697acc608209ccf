/*
 * Integration tests for the avatar, tracking and expression settings, run against a live scene
 * through SceneFixture. Each test changes controls with "set" and "click" commands, runs frames,
 * and then checks the state of scene components and the text of settings.ini (s.Settings). Phone
 * tracking and head-IK tests also send real UDP packets on loopback and wait for the receive
 * thread with Until. The helpers share one order of use: Open builds the fixture and opens the
 * settings panel, and LoadVrm writes a model file and loads it through the start screen. Restart
 * is used to show that saved values come back.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using OpenSee;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using VRM;
using VSeeFace;
using Xunit;

namespace Tests
{
    public class AvatarSettingsTests
    {
        /// <summary>
        /// The settings text is the initial content the fixture starts with, so a test can begin
        /// with hotkeys or other values already set.
        /// </summary>
        static SceneFixture Open(string settings = "")
        {
            var s = new SceneFixture(settings);
            s.OpenSettings();
            return s;
        }

        /// <summary>Runs frames, giving the receive thread time, until the condition holds.</summary>
        static bool Until(SceneFixture s, Func<bool> condition)
        {
            // Polls at most 300 times with a 5 ms sleep and one frame per try, about 1.5 s plus
            // frame time. The result is the condition checked once more, so a timeout returns
            // false for the caller to assert on.
            for (int i = 0; i < 300 && !condition(); i++) { System.Threading.Thread.Sleep(5); s.Frames(1); }
            return condition();
        }

        /// <summary>
        /// Reads the current weight of a preset on the placeholder model named Character, not on a
        /// loaded model.
        /// </summary>
        static float Weight(SceneFixture s, BlendShapePreset preset) => s.Get<VRMBlendShapeProxy>("Character").GetValue(BlendShapeKey.CreateFromPreset(preset));

        static void Press(SceneFixture s, params string[] keys)
        {
            // All keys are held together, kept down for 3 frames so per-frame key polling can see
            // the chord, and then released.
            s.Run(keys.Select(k => "hold " + k).ToArray());
            s.Frames(3);
            s.Run(keys.Select(k => "release " + k).ToArray());
        }

        [Fact]
        public void IPhoneTrackingAsksForDataAndDrivesFaceHeadAndEyes()
        {
            using var s = Open();
            // The two sockets bind the fixed loopback ports the app sends its data requests to:
            // 49993 for mode 1 and 21412 for mode 2. The 3 s timeout makes a missing request fail
            // the test instead of hanging it.
            using var fm3d = new UdpClient(new IPEndPoint(IPAddress.Loopback, 49993)) { Client = { ReceiveTimeout = 3000 } };
            using var vts = new UdpClient(new IPEndPoint(IPAddress.Loopback, 21412)) { Client = { ReceiveTimeout = 3000 } };
            const string P = "Canvas/Settings/Tracking/IPhone/";
            // Mode 1 is chosen before tracking is turned on, so turning it on makes the app send
            // mode 1's request text to port 49993.
            s.Run("set Canvas/Settings/General/IFacialMocapMode 1", "click Canvas/Settings/Tabs/Tracking", "set " + P + "IP 127.0.0.1", "set " + P + "On on");
            var from = new IPEndPoint(IPAddress.Any, 0);
            // Receive fills from with the app's sending endpoint. Send below replies to that
            // endpoint.
            Assert.Equal("FACEMOTION3D_OtherStreaming", Encoding.UTF8.GetString(fm3d.Receive(ref from)));
            void Send(UdpClient peer, string text) { var b = Encoding.UTF8.GetBytes(text); peer.Send(b, b.Length, from); }
            string Log() => File.ReadAllText(Path.Combine(s.DataPath, "Player.log"));

            // A malformed first packet leaves no data to apply.
            Send(fm3d, "jawOpen-xx|");
            // The test waits for the parse error in Player.log and then checks that the bad packet
            // raised no NullReferenceException.
            Assert.True(Until(s, () => Log().Contains("Failed to parse")));
            Assert.DoesNotContain("NullReferenceException", Log());

            // Eyes ease towards each packet's angles, so a few packets in a row.
            for (int i = 0; i < 10; i++)
            {
                // jawOpen-60 should give the A preset 0.6, and eyeBlink_R-99 should put the left
                // blink at full weight. The head entry's first three values become the IK target's
                // angles.
                Send(fm3d, "FM_x-3|jawOpen-60|eyeBlink_R-99|=head#10.0,20.0,5.0,0.03,0.06,0.09|leftEye#5.0,10.0,0.0|rightEye#6.0,12.0,0.0|");
                // The check expects each packet to close 60% of the gap to 6, keeping 40% of it:
                // after one packet x must exceed 6·0.6 = 3.6, and after two it must exceed
                // 6·(1−0.16) = 5.04. Because 6 is the rightEye x, the sides are swapped.
                Assert.True(Until(s, () => s.Get<OpenSeeVRMDriver>("Driver").ifmLeftEye.x > 6f * (1f - Mathf.Pow(0.4f, i + 1)) - 1e-3f));
            }
            Assert.Equal(0.6f, Weight(s, BlendShapePreset.A));
            Assert.Equal(1f, Weight(s, BlendShapePreset.Blink_L));
            var ik = s.Get<OpenSeeIKTarget>("IKTargetWrapper/IKTarget");
            // The IK target's local rotation takes the head's first three numbers, 10, 20 and 5,
            // as Euler angles.
            Assert.True(Vector3.Distance(ik.transform.localRotation.eulerAngles, new Vector3(10, 20, 5)) < 0.01f);
            // The left eye bone shows the packet's rightEye angles with the yaw negated: −12 reads
            // as 360−12 = 348.
            Assert.True(Vector3.Distance(s.Find("Character/Hips/Spine/Chest/Neck/Head/LeftEye").transform.localEulerAngles, new Vector3(6, 348, 0)) < 0.05f);

            // A malformed packet after good ones must not reset the face. The A weight stays at
            // the last good value.
            Send(fm3d, "jawOpen-xx|");
            s.Frames(5);
            Assert.Equal(0.6f, Weight(s, BlendShapePreset.A), 2);

            // Mode 2 is chosen while tracking is on, and the app then sends a JSON request
            // containing iOSTrackingDataRequest to port 21412.
            s.Run("click Canvas/Settings/Tabs/General", "set Canvas/Settings/General/IFacialMocapMode 2", "click Canvas/Settings/Tabs/Tracking");
            var request = Encoding.UTF8.GetString(vts.Receive(ref from));
            Assert.Contains("\"iOSTrackingDataRequest\"", request);
            // Replies must go to the first port listed in the request's "ports" array, not to the
            // request's source port.
            from.Port = int.Parse(Regex.Match(request, @"""ports"":\[(\d+)\]").Groups[1].Value);
            // This is a minimal JSON frame: found face, rotation, position, eye x values and one
            // JawOpen blendshape of 0.2. It is sent again after tracking is re-enabled.
            const string face = "{\"FaceFound\":true,\"Rotation\":{\"x\":1,\"y\":2,\"z\":3},\"Position\":{\"x\":3,\"y\":6,\"z\":9},\"EyeLeft\":{\"x\":9},\"EyeRight\":{\"x\":9},\"BlendShapes\":[{\"k\":\"JawOpen\",\"v\":0.2}]}";
            Send(vts, face);
            Assert.True(Until(s, () => Math.Abs(Weight(s, BlendShapePreset.A) - 0.2f) < 0.01f));
            Assert.True(Vector3.Distance(s.Find("FacialMocap").transform.position, new Vector3(-0.2f, 0.4f, -0.6f)) < 1e-4f);

            // Without a tracker, the eye bones go back to rest when the phone's eyes go off, or the phone.
            var eye = s.Find("Character/Hips/Spine/Chest/Neck/Head/LeftEye").transform;
            s.Run("set " + P + "Eyes off");
            Assert.Equal(0f, Quaternion.Angle(eye.localRotation, Quaternion.identity), 2);
            s.Run("set " + P + "Eyes on");
            Assert.True(Quaternion.Angle(eye.localRotation, Quaternion.identity) > 1f);
            // Turning the phone off must undo everything it drove: eye bones at rest, A weight at
            // 0, the IK target's external target cleared, and IFMEnabled=0 saved.
            s.Run("set " + P + "On off");
            Assert.Equal(0f, Quaternion.Angle(eye.localRotation, Quaternion.identity), 2);
            Assert.Equal(0f, Weight(s, BlendShapePreset.A));
            Assert.Null(ik.externalTarget);
            Assert.Contains("IFMEnabled=0", s.Settings);

            // With the phone's blendshapes but not its eyes, the tracker's gaze moves the eye bones.
            s.Run("set " + P + "Eyes off", "set " + P + "On on");
            // Turning tracking back on sends a new request. Reading it updates from to the app's
            // current endpoint before the frame is sent.
            vts.Receive(ref from);
            Send(vts, face);
            Assert.True(Until(s, () => Math.Abs(Weight(s, BlendShapePreset.A) - 0.2f) < 0.01f));
            // Only the tracker's gaze is fed here, so the eye bone turning must come from the
            // tracker, because the phone's eyes are off.
            s.Track(gazeX: 0.5f);
            Assert.True(Quaternion.Angle(eye.localRotation, Quaternion.identity) > 1f);
        }

        [Fact]
        public void SyntheticGazeLooksAtTargetOrCameraAndIsSaved()
        {
            using var s = Open();
            // Turning SyntheticGaze on enables VRMLookAtHead aimed at LookTarget and turns the eye
            // bones. It is saved as SyntheticGaze=1.
            s.Run("click Canvas/Settings/Tabs/Avatar", "set Canvas/Settings/Avatar/SyntheticGaze on");
            var look = s.Get<VRMLookAtHead>("Character");
            Assert.True(look.enabled);
            Assert.Equal("LookTarget", look.Target.name);
            Assert.True(Quaternion.Angle(s.Find("Character/Hips/Spine/Chest/Neck/Head/LeftEye").transform.localRotation, Quaternion.identity) > 1f);
            Assert.Contains("SyntheticGaze=1", s.Settings);
            // GazeType 1 points the look-at at the main camera instead of LookTarget.
            s.Run("set Canvas/Settings/Avatar/GazeType 1");
            Assert.Equal("MainCamera", look.Target.name);
            s.Run("set Canvas/Settings/Avatar/SyntheticGaze off");
            Assert.False(look.enabled);
            Assert.Contains("SyntheticGaze=0", s.Settings);

            // A 30-point model (model -1 on a camera) forces it, the toggle staying off.
            File.AppendAllText(Path.Combine(s.DataPath, "settings.ini"), "CameraName=Stand-in Camera\nModel=4\n");
            // Restart reads the lines appended to settings.ini. The look-at must be enabled while
            // the driver's gazeTracking and the toggle both stay off.
            s.Restart();
            Assert.True(s.Get<VRMLookAtHead>("Character").enabled);
            Assert.False(s.Get<OpenSeeVRMDriver>("Driver").gazeTracking);
            Assert.False(s.Get<Toggle>("Canvas/Settings/Avatar/SyntheticGaze").isOn);
        }

        /// <summary>Adds a model file (a .vsfavatar is a bundle of the same model) to the list and loads it.</summary>
        internal static void LoadVrm(SceneFixture s, string file = "a.vrm", VrmFiles vrm = null)
        {
            // The model bytes are written into the fixture's data folder, using a default VrmFiles
            // when none is given.
            var path = Path.Combine(s.DataPath, file);
            File.WriteAllBytes(path, (vrm ?? new VrmFiles()).Build());
            // The path is queued as the answer to the file dialog that Add opens. For a
            // .vsfavatar, "ok" also answers the message box shown about bundles.
            PlayerConsole.Feed(path);
            if (file.EndsWith(".vsfavatar")) PlayerConsole.Feed("ok");
            s.Run("click Canvas/StartScreen/Avatars/Add");
            // Selecting the list entry by its file name and pressing Load loads it. The 6 frames
            // let the loader finish replacing the current avatar.
            s.Run("click Canvas/StartScreen/Avatars/List/" + file, "click Canvas/StartScreen/Avatars/Load");
            s.Frames(6);
        }

        [Fact]
        public void AvatarSettingsApplyToTheModelAndEachNewOneAndPersist()
        {
            using var s = Open();
            const string A = "set Canvas/Settings/Avatar/";
            // Every avatar setting is set once before any model is loaded, so Check can show that
            // the placeholder got them and that the next loaded model inherits them.
            s.Run("click Canvas/Settings/Tabs/Avatar", A + "BodyStiffness 90", A + "NeckStiffness 2", A + "ShoulderStiffness 0.25", A + "Locomotion on", A + "NoOffscreenUpdates on", A + "HideModel on");
            var loader = s.Get<AvatarLoader>("AvatarLoader");
            void Check(GameObject model)
            {
                var ik = loader.vrik.solver;
                // The expected tuple pairs each set value with a solver field: BodyStiffness 90 as
                // maxRootAngle 90, a fixed body rotation stiffness of 0.2, NeckStiffness 2 as 0.4,
                // ShoulderStiffness 0.25 as 0.75 on both shoulder weights, and Locomotion on as
                // weight 1.
                Assert.Equal((90f, 0.2f, 0.4f, 0.75f, 0.75f, 1f), (ik.spine.maxRootAngle, ik.spine.bodyRotStiffness, ik.spine.neckStiffness, ik.leftArm.shoulderRotationWeight, ik.rightArm.shoulderTwistWeight, ik.locomotion.weight));
                // With HideModel on, every transform of the model, children included, must be on
                // layer 13.
                Assert.True(model.GetComponentsInChildren<Transform>().All(t => t.gameObject.layer == 13));
            }
            Check(s.Find("Character"));
            LoadVrm(s);
            // A different name shows the loader replaced the placeholder, so the checks below run
            // on the new model.
            Assert.NotEqual("Character", loader.avatar.name);
            Check(loader.avatar);
            // NoOffscreenUpdates on must clear updateWhenOffscreen on every skinned mesh of the
            // new model.
            Assert.All(loader.avatar.GetComponentsInChildren<SkinnedMeshRenderer>(), r => Assert.False(r.updateWhenOffscreen));
            s.Run(A + "HideModel off");
            Assert.Equal(0, loader.avatar.layer);
            // The 80 frames give settings.ini time to be written before its lines are checked.
            // NoOffscreenUpdates is saved inverted, as UpdateOffscreen=0.
            s.Frames(80);
            foreach (var line in new[] { "BodyStiffness=90", "NeckStiffness=2", "ShoulderStiffness=0.25", "Locomotion=1", "UpdateOffscreen=0", "HideModel=0" })
                Assert.Contains(line, s.Settings);
            s.Restart();
            Assert.Equal(90f, s.Get<AvatarLoader>("AvatarLoader").vrik.solver.spine.maxRootAngle);
            Assert.True(s.Get<Toggle>("Canvas/Settings/Avatar/NoOffscreenUpdates").isOn);
        }

        /// <summary>A bundle whose glTF nodes carry serialized components in their extras.</summary>
        internal static VrmFiles Bundle(params (int node, string components)[] entries) =>
            new VrmFiles { Edit = json => { foreach (var (node, components) in entries) json["nodes"][node]["extras"] = System.Text.Json.Nodes.JsonNode.Parse("{\"components\":" + components + "}"); } };

        [Fact]
        public void BundleComponentsApplyWhileTheirModelIsLoaded()
        {
            using var s = Open();
            // Node 0 carries two effect components, an unknown type and a configuration. Node 2
            // carries a camera with VSF_MainCamera, node 7 a static marker, and node 20 a
            // paintable component.
            LoadVrm(s, "fx.vsfavatar", Bundle(
                (0, "[{\"type\":\"VSeeFace.VSF_SetEffectBloom\",\"fields\":{\"bloomIntensity\":7,\"bloomColor\":{\"r\":1,\"g\":0,\"b\":0,\"a\":1}}}," +
                    "{\"type\":\"VSeeFace.VSF_SetEffectColorGrading\",\"fields\":{\"colorGradingSaturation\":-50}},{\"type\":\"No.Such.Component\"}," +
                    "{\"type\":\"VSeeFace.VSF_Configuration\",\"fields\":{\"disableDefaultReflectionProbe\":true,\"overrideModelHeight\":true,\"modelHeight\":1.98,\"modelGroundOffset\":-0.5}}]"),
                (2, "[{\"type\":\"UnityEngine.Camera\"},{\"type\":\"VSeeFace.VSF_MainCamera\",\"fields\":{\"disableSetup\":true}}]"),
                (7, "[{\"type\":\"VSeeFace.VSF_Static\"}]"),
                (20, "[{\"type\":\"DokoDemoPainterPaintable\"}]")));
            var loader = s.Get<AvatarLoader>("AvatarLoader");
            // The unknown component type must be skipped with its name logged, while the other
            // components still apply.
            Assert.Contains("No.Such.Component", File.ReadAllText(Path.Combine(s.DataPath, "Player.log")));
            var setup = s.Get<PostProcessingSetup>("PostProcessing");
            var bloom = setup.profile.GetSetting<Bloom>();
            // effectApplier being set shows the bundle's effects are in force. Bloom must be
            // active with the bundle's intensity 7 and red color.
            Assert.True(setup.effectApplier && bloom.active);
            Assert.Equal((7f, new Color(1, 0, 0, 1)), (bloom.intensity.value, bloom.color.value));
            Assert.Equal(-50f, setup.profile.GetSetting<ColorGrading>().saturation.value);
            Assert.False(s.Find("ReflectionProbe").activeSelf);
            // modelHeight 1.98 is expected as a tracking-space scale of 1.5, which matches 1.98 /
            // 1.32, the divisor the loading test applies to head height. A modelGroundOffset of
            // −0.5 is expected to lift the container to +0.5.
            Assert.Equal(1.5f, loader.trackingSpace.localScale.x, 3);
            Assert.Equal(0.5f, s.Find("AvatarContainer").transform.position.y, 3);
            Assert.True(loader.avatar.GetComponentInChildren<DokoDemoPainterPaintable>().modelReady);
            var camera = loader.avatar.GetComponentInChildren<VSF_MainCamera>();
            Assert.Same(s.Get<CameraManager>("CameraAnchor/MainCamera"), camera.cameraManager);
            // Toggling the component off and on must make its own camera the active one, and the
            // camera manager must already be linked to the scene's main camera.
            camera.enabled = false;
            camera.enabled = true;
            Assert.Same(camera.GetComponent<Camera>(), CameraManager.GetActiveCam());

            // The static part keeps its world pose while the head turns with tracking.
            var head = loader.avatarAnimator.GetBoneTransform(HumanBodyBones.Head);
            var jaw = head.Find("Jaw");
            var (headPose, jawPose) = (head.rotation, jaw.rotation);
            // Five frames at yaw 0 and then 25 at yaw 20 turn the head. The jaw must keep its
            // world rotation, so it stays still while the head turns.
            for (int i = 0; i < 30; i++) s.Track(yaw: i < 5 ? 0 : 20);
            Assert.True(Quaternion.Angle(headPose, head.rotation) > 5f);
            Assert.True(Quaternion.Angle(jawPose, jaw.rotation) < 0.01f);
            s.Frames(80);
            // Effects coming from a bundle are not written to the user's settings.
            Assert.DoesNotContain("PostProcessingSetup.bloomIntensity=7", s.Settings);

            LoadVrm(s);
            // Loading a plain model removes the bundle's effects: the reflection probe comes back,
            // and bloom returns to the user's own intensity and on/off state.
            Assert.False(setup.effectApplier);
            Assert.True(s.Find("ReflectionProbe").activeSelf);
            Assert.Equal(setup.bloomIntensity, bloom.intensity.value);
            Assert.Equal(setup.enabledBloom, bloom.active);
            s.Run("click Canvas/Settings/Tabs/Camera", "set Canvas/Settings/Camera/Image/PostProcessing/bloomIntensity 1.25");
            s.Frames(80);
            // A value the user changes is saved again once a plain model is loaded.
            Assert.Contains("PostProcessingSetup.bloomIntensity=1.25", s.Settings);
        }

        [Fact]
        public void ExpressionDetectionModesApplyAndAreSavedAndA30PointModelTurnsItOff()
        {
            using var s = Open();
            var detector = s.Get<OpenSeeExpression>("OpenSeeExpression");
            const string D = "Canvas/Settings/Expressions/Detection/";
            // Each detection mode is a separate toggle and saved as a number: Simple as 2, Full as
            // 1, None as 0. The simple-smoothing row is shown only in Simple mode.
            s.Run("click Canvas/Settings/Tabs/Expressions", "set " + D + "Simple on");
            Assert.True(detector.enabled && detector.simpleMode && s.Find(D + "SimpleSmoothing").activeSelf);
            Assert.Contains("ExpressionDetection=2", s.Settings);
            s.Run("set " + D + "Full on");
            Assert.True(detector.enabled && !detector.simpleMode && !s.Find(D + "SimpleSmoothing").activeSelf);
            Assert.True(s.Find("Canvas/Settings/Expressions/Calibration/Stabilizer").activeSelf);
            Assert.Contains("ExpressionDetection=1", s.Settings);
            s.Run("set " + D + "None on");
            Assert.False(detector.enabled);
            Assert.Contains("ExpressionDetection=0", s.Settings);

            // The saved ExpressionDetection=1 is overridden at start, because the appended camera
            // and model lines select a model that turns detection off and forces the None toggle.
            File.AppendAllText(Path.Combine(s.DataPath, "settings.ini"), "ExpressionDetection=1\nCameraName=Stand-in Camera\nModel=4\n");
            s.Restart();
            Assert.False(s.Get<OpenSeeExpression>("OpenSeeExpression").enabled);
            Assert.True(s.Get<Toggle>(D + "None").isOn);
        }

        [Fact]
        public void LeapButtonAndHotkeysToggleTrackingAndRunTheirActionsWhileHotkeysAreOn()
        {
            // The settings start with two hotkeys already assigned, HotkeyCloser_Cam and
            // HotkeyToggle_Lip_Sync.
            using var s = Open("HotkeyCloser_Cam=119\nHotkeyToggle_Lip_Sync=120\n");
            var hands = UnityEngine.Object.FindObjectOfType<FinalIKOrionLeapHandController>();
            Assert.True(hands.track);
            s.Run("click Canvas/Settings/Tabs/Tracking", "click Canvas/Settings/Tracking/Leap/Track");
            Assert.False(hands.track);
            // The Leap button turns white when tracking is off, and the state is saved as
            // TrackLeapMotion=0.
            Assert.Equal(Color.white, s.Get<Image>("Canvas/Settings/Tracking/Leap/Track").color);
            Assert.Contains("TrackLeapMotion=0", s.Settings);
            // Ctrl+F7 leaves Leap tracking off, while Ctrl+Shift+F7 turns it back on.
            Press(s, "LeftControl", "F7");
            Assert.False(hands.track);
            Press(s, "LeftControl", "LeftShift", "F7");
            Assert.True(hands.track);
            // F8 is expected to switch to camera preset 1, and F9 to turn lip sync on.
            Press(s, "F8");
            Assert.Equal(1, s.Get<Dropdown>("Canvas/Settings/Camera/View/CameraPreset").value);
            Press(s, "F9");
            Assert.True(s.Get<Toggle>("Canvas/Settings/General/Audio/LipSync").isOn);
            // Assigned in its field: it takes the keys and fires while they are held.
            s.Run("click Canvas/Settings/Tracking/Leap/Hotkeys/Reset_Position");
            Press(s, "LeftAlt", "F10");
            Assert.True(s.Get<OpenSeeIKTarget>("IKTargetWrapper/IKTarget").calibrate);
            // The chord Alt+F10 is saved as the number 0x400 + 121.
            Assert.Contains("HotkeyReset_Position=" + (0x400 + 121), s.Settings);

            s.Run("click Canvas/Settings/Tabs/General", "set Canvas/Settings/General/GlobalHotkeys off");
            // With global hotkeys off, the same chord no longer toggles Leap tracking, which stays
            // on.
            Press(s, "LeftControl", "LeftShift", "F7");
            Assert.True(hands.track);
            Assert.Contains("GlobalHotkeys=0", s.Settings);
        }

        [Fact]
        public void TextPacketsMapNamesSwapSidesUnlessMirroredAndApplyDeadZones()
        {
            var p = new FacialMocapReceiver.FacialMocapParser();
            // Each call feeds text to the same parser, so the mirror flag set later carries over.
            // parse must succeed, and the returned blendshape map is keyed by upper-case names.
            System.Collections.Generic.Dictionary<string, float> Parse(string text) { p.SetData(text); Assert.True(p.parse()); return p.GetData().blendshapes; }
            // Entries are name-value pairs joined by '-' or '&', ended by '|'. Values are on a
            // 0–100 scale, and the part after '=' carries head data.
            var b = Parse("eyeBlinkLeft-2|eyeBlink_R-97|mouthFunnel-57|mouthPucker-17|jawOpen-3|JAW_L-40|jawLeft-90|mouthSmile_L-150|cheekPuff&30|=head#1.0,2.0,3.0|");
            // Without mirroring, sides swap: eyeBlinkLeft 2 gives the right blink 0, eyeBlink_R 97
            // gives the left blink 1, and mouthSmile_L 150 gives the right smile at most 1. The
            // low values mouthPucker 17 and jawOpen 3 end at 0, mouthFunnel 57 rounds to 0.5,
            // JAW_L 40 gives the right jaw 0.4, and cheekPuff&30 gives 0.3.
            Assert.Equal((0f, 1f, 0.5f, 0f, 0f, 0.4f, 1f, 0.3f), (b["EYEBLINKRIGHT"], b["EYEBLINKLEFT"], MathF.Round(b["MOUTHFUNNEL"], 3), b["MOUTHPUCKER"], b["JAWOPEN"], b["JAWRIGHT"], b["MOUTHSMILERIGHT"], b["CHEEKPUFF"]));
            // jawLeft-90 does not produce a JAWLEFT entry.
            Assert.False(b.ContainsKey("JAWLEFT"));
            p.mirror = true;
            // With mirroring on, eyeBlinkLeft 50 stays on the left as 0.5. The entry with an
            // unknown name does not stop the parse.
            Assert.Equal(0.5f, Parse("Ŝmile-5|eyeBlinkLeft-50|=")["EYEBLINKLEFT"]);
            p.SetData("jawOpen-x|=");
            // A value that is not a number fails the whole parse.
            Assert.False(p.parse());
        }

        [Fact]
        public void HeadIKWeightFallsBackWithoutALiveSourceAndReturnsWithOne()
        {
            using var s = Open();
            var weight = s.Get<HeadIKWeightController>("HeadIKWeight");
            var spine = s.Get<AvatarLoader>("AvatarLoader").vrik.solver.spine;
            var openSee = s.Get<OpenSee.OpenSee>("OpenSee");
            // Sends one face packet per frame to the OpenSee listen port and waits for
            // receivedPackets to grow, so every packet is counted before the frame runs.
            void Track(int frames)
            {
                for (int i = 0; i < frames; i++)
                {
                    var packet = FaceTracker.Program.Packet(0, i, 640, 480, 0, 0, 1, 1, 0, 0, 0, 0, 0);
                    int n = openSee.receivedPackets;
                    using var udp = new UdpClient();
                    udp.Send(packet, packet.Length, "127.0.0.1", openSee.listenPort);
                    Until(s, () => openSee.receivedPackets > n);
                    s.Frames(1);
                }
            }
            s.Frames(100);
            // With no packets for 100 frames, both spine IK weights fall to 0.
            Assert.Equal((0f, 0f), (spine.positionWeight, spine.rotationWeight));
            weight.checkOpenSee = false;
            Track(20);
            // With checkOpenSee off, received packets do not count as a live source, so the weight
            // stays 0.
            Assert.Equal(0f, spine.rotationWeight);
            weight.checkOpenSee = true;
            Track(40);
            // Once checkOpenSee is on, 40 frames of packets bring the rotation weight to 1. After
            // 100 idle frames it drops back to 0.
            Assert.Equal(1f, spine.rotationWeight);
            s.Frames(100);
            Assert.Equal(0f, spine.rotationWeight);
            // SetAliveSignal alone counts as a live source and brings the weight back to 1 within
            // 40 frames.
            weight.SetAliveSignal();
            s.Frames(40);
            Assert.Equal(1f, spine.rotationWeight);
        }
    }
}
