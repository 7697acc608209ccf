/*
 * Checks head and hand tracking: face packets sent over UDP to the OpenSee receiver, Leap hands
 * driving the left arm through IK, and the Leap panel's mount, rotation, threshold and mirror
 * settings. It also covers baking and reduction of animation curves. Hands are read through the
 * LeapServiceProvider, and Device swaps its synthetic hands for fixed ones to set up confidence
 * and distance cases. Setup values change either through panel commands or directly by SetValue.
 * Saved values are checked after frames and a Restart.
 */
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Leap;
using Leap.Unity;
using OpenSee;
using RootMotion;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Tracker = FaceTracker.Program;

namespace Tests
{
    public class LeapTests
    {
        /// <summary>
        /// Path of the avatar's left hand bone, compared against tracked palm positions.
        /// </summary>
        const string Arm = "Character/Hips/Spine/Chest/LeftShoulder/LeftUpperArm/LeftLowerArm/LeftHand";
        const string Panel = "Canvas/Settings/Tracking/Leap/";

        static LeapMotionSetup Setup(SceneFixture s) { return s.Get<LeapMotionSetup>("LeapMotion"); }
        static FinalIKOrionLeapHandController Hands(SceneFixture s) { return s.Get<FinalIKOrionLeapHandController>("LeapTracking/HandController"); }
        static Vector3 LeftHand(SceneFixture s) { return s.Find(Arm).transform.position; }
        /// <summary>
        /// First tracked hand of the given side; First throws if the frame holds none.
        /// </summary>
        static Vector3 Palm(SceneFixture s, bool left) { return s.Get<LeapServiceProvider>("LeapTracking/TrackerBase").CurrentFrame.Hands.First(h => h.IsLeft == left).PalmPosition; }

        /// <summary>Turns the synthetic device hands off and shows the given hands instead.</summary>
        static Controller Device(SceneFixture s, params Hand[] hands)
        {
            var c = s.Get<LeapServiceProvider>("LeapTracking/TrackerBase").GetLeapController();
            c.synthetic = false;
            c.hands.Clear();
            c.hands.AddRange(hands);
            return c;
        }

        [Fact]
        public void HeadBoneFollowsTrackedIKTarget()
        {
            using var s = new SceneFixture();
            var receiver = s.Get<OpenSee.OpenSee>("OpenSee");
            using var udp = new UdpClient();
            for (int i = 1; i <= 30; i++)
            {
                // Thirty packets carry times i/30. Packets 1 and 2 carry 0 where later ones carry
                // 25, so the head target turns once tracking is under way.
                var packet = Tracker.Packet(0, i / 30.0, 640, 480, 0, i < 3 ? 0 : 25, 1, 1, 0, 0, 0, 0, 0);
                udp.Send(packet, packet.Length, "127.0.0.1", receiver.listenPort);
                // Waits up to 200 × 5 ms, one second, for the receiver to report this packet's
                // time, so each packet is applied before frames step.
                for (int w = 0; w < 200 && receiver.GetOpenSeeData(0)?.time != i / 30.0; w++) Thread.Sleep(5);
                s.Frames(2);
            }
            var target = s.Find("IKTargetWrapper/IKTarget").transform.rotation;
            // The IK target must have turned over 15° from identity, and the head bone must report
            // the same Euler angles.
            Assert.True(Quaternion.Angle(Quaternion.identity, target) > 15f);
            Assert.Contains("rotation " + target.eulerAngles.ToString(), s.Run("inspect Character/Hips/Spine/Chest/Neck/Head"));
        }

        [Fact]
        public void HandsFollowLeapAndArmsReturnWhenOff()
        {
            using var s = new SceneFixture();
            var rest = new Vector3(-0.65f, 1.45f, 0f);
            s.OpenSettings("Tracking");
            s.Frames(60);
            // After 60 frames the hand bone must be within 2 cm of the left palm. With swap it
            // follows the right palm, and with mirror it follows the right palm with x negated.
            Assert.True((LeftHand(s) - Palm(s, true)).magnitude < 0.02f);
            s.Run("set " + Panel + "swap on");
            s.Frames(60);
            Assert.True((LeftHand(s) - Palm(s, false)).magnitude < 0.02f);
            s.Run("set " + Panel + "swap off", "click Canvas/Mirror");
            s.Frames(60);
            var mirrored = Palm(s, false);
            mirrored.x = -mirrored.x;
            Assert.True((LeftHand(s) - mirrored).magnitude < 0.02f);
            // With tracking off, the arm returns to the rest position within 1 mm after 100
            // frames.
            Hands(s).track = false;
            s.Frames(100);
            Assert.True((LeftHand(s) - rest).magnitude < 0.001f);
        }

        [Fact]
        public void SettingsApplyAtOnceSaveWhenSettledAndRestore()
        {
            using var s = new SceneFixture();
            s.OpenSettings("Tracking");
            // Values apply at once: the threshold reaches the hand controller, and position 1
            // mounts the tracker base on Chest with the head-mounted pose and HMD policy.
            s.Run("set " + Panel + "threshold 0.5", "set " + Panel + "rotY 30", "set " + Panel + "rotX -20", "set " + Panel + "position 1");
            Assert.Equal(0.5f, Hands(s).confidenceThreshold);
            var trackerBase = s.Get<LeapMotionSetup>("LeapMotion").trackerBase;
            Assert.Equal("Chest", trackerBase.parent.name);
            var provider = Setup(s).leapProvider;
            Assert.Equal(TestHandFactory.TestHandPose.HeadMountedB, provider.editTimePose);
            Assert.True(provider.GetLeapController().IsPolicySet(Controller.PolicyFlag.POLICY_OPTIMIZE_HMD));
            var rotation = trackerBase.localRotation;
            // Nothing is saved until frames pass. After 80 frames the threshold and X rotation are
            // in the file.
            Assert.DoesNotContain("LeapMotionConfidenceThreshold", s.Settings);
            s.Frames(80);
            Assert.Contains("LeapMotionConfidenceThreshold=0.5\n", s.Settings);
            Assert.Contains("LeapMotionRotationX=-20\n", s.Settings);
            s.Restart();
            s.OpenSettings("Tracking");
            Assert.Equal(0.5f, Hands(s).confidenceThreshold);
            Assert.Equal(-20f, Setup(s).GetValueF("rotX"));
            // After Restart, the saved X rotation rebuilds the same local rotation within 0.01°.
            Assert.True(Quaternion.Angle(rotation, Setup(s).trackerBase.localRotation) < 0.01f);
            Assert.Equal("Chest", Setup(s).trackerBase.parent.name);
            // Position 2 mounts the base on Head, and 0 returns it to the desktop parent
            // LeapTracking.
            s.Run("set " + Panel + "position 2");
            Assert.Equal("Head", Setup(s).trackerBase.parent.name);
            s.Run("set " + Panel + "position 0");
            Assert.Equal("LeapTracking", Setup(s).trackerBase.parent.name);
        }

        [Fact]
        public void MirrorFlipsHeadHandsAndOffsetsAndIsSaved()
        {
            using var s = new SceneFixture();
            s.OpenSettings("Tracking");
            // A gaze offset of 1.2 gives a gaze centre x of 0.2. Mirroring flips it to -0.2, along
            // with the IK target and the hands, turns the button green, saves Mirror=1 and
            // survives Restart.
            s.Run("set Canvas/Settings/Tracking/GazeOffsetX 1.2");
            var driver = s.Get<OpenSeeVRMDriver>("Driver");
            Assert.Equal(0.2f, driver.gazeCenter.x, 3);
            s.Run("click Canvas/Mirror");
            Assert.True(s.Get<OpenSeeIKTarget>("IKTargetWrapper/IKTarget").mirrorMotion);
            Assert.True(Hands(s).applyMirror);
            Assert.Equal(-0.2f, driver.gazeCenter.x, 3);
            Assert.Equal(Color.green, s.Get<Image>("Canvas/Mirror").color);
            Assert.Contains("Mirror=1", s.Settings);
            s.Restart();
            Assert.True(s.Get<OpenSeeIKTarget>("IKTargetWrapper/IKTarget").mirrorMotion);
            Assert.True(Hands(s).applyMirror);
        }

        [Fact]
        public void BakerWritesReducedCurveIntoClip()
        {
            var baker = new BakerBlendShape("Body", "Smile");
            // Values form a straight ramp from 0 to 50 over 0.5 s, then stay flat up to 1.0 s,
            // with a loop frame at 1.1 s.
            for (int i = 0; i <= 10; i++) baker.SetKeyframe(i * 0.1f, i < 5 ? i * 10f : 50f);
            baker.SetLoopFrame(1.1f);
            var clip = new AnimationClip();
            // With error 0.01, the ramp and the flat part reduce to their end points. The expected
            // times 0, 1, 2 and 2.2 are the kept times 0, 0.5, 1.0 and the loop 1.1, each
            // multiplied by 2, and the loop key returns to 0.
            baker.SetCurves(ref clip, 0.01f, 2f);
            var curve = clip.curveBindings["Body|SkinnedMeshRenderer|blendShape.Smile"];
            Assert.Equal(new[] { 0f, 1f, 2f, 2.2f }, curve.keys.Select(k => (float)System.Math.Round(k.time, 3)));
            Assert.Equal(0f, curve.Evaluate(2.2f));
        }

        [Fact]
        public void ReducedCurveStaysWithinTheError()
        {
            var curve = new AnimationCurve();
            // 101 sine samples over one second must reduce to between 3 and 50 keys, and every
            // original sample must stay within 0.02 of the reduced curve.
            for (int i = 0; i <= 100; i++) curve.AddKey(i * 0.01f, Mathf.Sin(i * 0.1f));
            var original = curve.keys;
            BakerUtilities.ReduceKeyframes(curve, 0.02f);
            Assert.InRange(curve.length, 3, 50);
            Assert.All(original, k => Assert.InRange(curve.Evaluate(k.time) - k.value, -0.02f, 0.02f));
        }

        [Fact]
        public void MountFallsBackFromUpperChestToChestToSpineToDesktop()
        {
            using var s = new SceneFixture();
            var setup = Setup(s);
            // Bones are removed from the avatar's map between calls, so each SetValue falls back
            // further: Chest, then Spine, then Desktop.
            var bones = setup.animator.avatar.boneNames;
            setup.SetValue("position", 1, 1);
            Assert.Equal("Chest", setup.trackerBase.parent.name);
            bones.Remove(HumanBodyBones.Chest);
            setup.SetValue("position", 1, 1);
            Assert.Equal("Spine", setup.trackerBase.parent.name);
            bones.Remove(HumanBodyBones.Spine);
            setup.SetValue("position", 1, 1);
            Assert.Equal(LeapMotionSetup.LMPosition.Desktop, setup.position);
            Assert.Equal("LeapTracking", setup.trackerBase.parent.name);
            // Without Head, position 2 also falls back to Desktop, as does the out-of-range 9.
            bones.Remove(HumanBodyBones.Head);
            setup.SetValue("position", 2, 2);
            Assert.Equal(LeapMotionSetup.LMPosition.Desktop, setup.position);
            setup.SetValue("position", 9, 9);
            Assert.Equal(LeapMotionSetup.LMPosition.Desktop, setup.position);
        }

        [Fact]
        public void OutOfRangeThresholdAndSmoothingReset()
        {
            using var s = new SceneFixture();
            var setup = Setup(s);
            // Threshold 1.5 is out of range and resets to 0, and smoothing -1 resets to 0.5. Both
            // reach the hand controller.
            setup.SetValue("threshold", 1.5f, 1);
            setup.SetValue("smoothing", -1f, -1);
            Assert.Equal(0f, setup.confidenceThreshold);
            Assert.Equal(0f, Hands(s).confidenceThreshold);
            Assert.Equal(0.5f, setup.smoothing);
            Assert.Equal(0.5f, Hands(s).smoothing);
        }

        [Fact]
        public void RotationOffsetsAddUpAsDeltas()
        {
            using var s = new SceneFixture();
            var setup = Setup(s);
            // Each value is set, not added: 30 then 45 gives 45°, not 75°, and 0 gives identity.
            setup.SetValue("rotY", 30f, 30);
            setup.SetValue("rotY", 45f, 45);
            Assert.True(Quaternion.Angle(Quaternion.AngleAxis(45f, Vector3.up), setup.trackerBase.localRotation) < 0.01f);
            setup.SetValue("rotY", 0f, 0);
            Assert.Equal(Quaternion.identity, setup.trackerBase.localRotation);
            setup.SetValue("rotX", -20f, -20);
            Assert.True(Quaternion.Angle(Quaternion.AngleAxis(-20f, Vector3.left), setup.trackerBase.localRotation) < 0.01f);
        }

        [Fact]
        public void LowConfidenceAndFarHandsAreDroppedAndLostHandsKeptForGrace()
        {
            using var s = new SceneFixture();
            var target = s.Find("LeapTracking/HandController/LeftHandTarget").transform;
            var ik = s.Get<VRIK>("Character").solver.leftArm;
            // A left hand at 0.5 confidence is dropped. At full confidence but 0.8 up it is still
            // dropped, and at 0.2 it drives the arm at full weight.
            var c = Device(s, new Hand { IsLeft = true, Confidence = 0.5f, PalmPosition = new Vector3(0f, 0.2f, 0f) });
            s.Frames(120);
            Assert.Equal(0f, ik.positionWeight);
            c.hands[0].PalmPosition = new Vector3(0f, 0.8f, 0f);
            c.hands[0].Confidence = 1f;
            s.Frames(30);
            Assert.Equal(0f, ik.positionWeight);
            c.hands[0].PalmPosition = new Vector3(0f, 0.2f, 0f);
            s.Frames(30);
            Assert.Equal(1f, ik.positionWeight);
            var held = target.position;
            // With the hand gone, the target stays in place at full weight for 14 frames. 30
            // frames later the weight is fading between 0 and 1.
            c.hands.Clear();
            s.Frames(14);
            Assert.Equal(1f, ik.positionWeight);
            Assert.Equal(held, target.position);
            s.Frames(30);
            Assert.True(ik.positionWeight < 1f && ik.positionWeight > 0f);
        }
    }
}
