/*
 * Drives the scene through a SceneFixture and checks how face tracking reaches the avatar: the IK
 * target's yaw, blendshape weights, eye bones, the rate overlay, calibration, settings sliders
 * with their saved file, packet parsing and dropping, and blink options. Tests that need the scene
 * build their own fixture in a using declaration, so it is disposed when the test returns. Weight
 * and Yaw read the results back after the frames a test has run.
 */
using System.IO;
using System.Net.Sockets;
using System.Threading;
using OpenSee;
using UnityEngine;
using UnityEngine.UI;
using VRM;
using Xunit;
using Tracker = FaceTracker.Program;

namespace Tests
{
    public class TrackingTests
    {
        /// <summary>
        /// Reads the proxy's current weight for the preset's key on the Character object.
        /// </summary>
        static float Weight(SceneFixture s, BlendShapePreset p) { return s.Get<VRMBlendShapeProxy>("Character").GetValue(BlendShapeKey.CreateFromPreset(p)); }
        /// <summary>
        /// DeltaAngle from 0 turns the Euler y, which runs 0 to 360, into a signed angle, so a turn
        /// of 10 degrees the other way reads -10 rather than 350 and the ranges below can straddle
        /// zero.
        /// </summary>
        static float Yaw(SceneFixture s) { return Mathf.DeltaAngle(0, s.Find("IKTargetWrapper/IKTarget").transform.localEulerAngles.y); }

        [Fact]
        public void OverlayTargetAndWeightsFollowTheFace()
        {
            using var s = new SceneFixture();
            // Five frames facing forward, then 35 at yaw 20, with eyes nearly shut, gaze to one
            // side and mouth wide; every assertion reads the state after the last frame.
            for (int i = 0; i < 40; i++) s.Track(yaw: i < 5 ? 0 : 20, left: 0.05f, right: 0.05f, gazeX: 0.8f, mouth: 0.9f);
            // The overlay holds tab-separated rate lines and the camera size, matching the 640
            // width read back from tracking data in BadPacketsAreDroppedAndReceivingGoesOn.
            Assert.Equal("FPS\t60\nTR\t30\n640x480", s.Get<Text>("Canvas/Rate").text);
            Assert.InRange(Yaw(s), 19f, 21f);
            Assert.Contains("localRotation (", s.Run("inspect IKTargetWrapper/IKTarget"));
            // Eye openness 0.05 on both sides must give a full blink, while mouth 0.9 must give A
            // at 0.8 or more.
            Assert.InRange(Weight(s, BlendShapePreset.Blink), 0.99f, 1f);
            Assert.InRange(Weight(s, BlendShapePreset.A), 0.8f, 1f);
            Assert.True(Weight(s, BlendShapePreset.LookRight) > 0.5f);
            // Gaze 0.8 is checked twice: as a LookRight weight above 0.5 and as the left eye bone
            // turned more than 8 degrees on y.
            Assert.True(s.Find("Character/Hips/Spine/Chest/Neck/Head/LeftEye").transform.localEulerAngles.y > 8f);
            Assert.Contains("Blink 1.00", s.Run("inspect Character"));
        }

        [Fact]
        public void CalibrateCentresTheCurrentPose()
        {
            using var s = new SceneFixture();
            // One frame facing forward, then 20 at yaw 30, so the target has settled near 30
            // before calibrating.
            s.Track(yaw: 0);
            for (int i = 0; i < 20; i++) s.Track(yaw: 30);
            Assert.InRange(Yaw(s), 29f, 31f);
            s.Run("click Canvas/Calibrate");
            Assert.False(s.Get<WatchKeys>("WatchKeys").resetSkeleton); // carried out in the frame after the click
            for (int i = 0; i < 20; i++) s.Track(yaw: 30);
            // Twenty more frames at the same yaw must clear the calibrate flag and bring the yaw
            // within a degree of zero, so the pose held while calibrating becomes the new centre.
            Assert.False(s.Get<OpenSeeIKTarget>("IKTargetWrapper/IKTarget").calibrate);
            Assert.InRange(Yaw(s), -1f, 1f);
        }

        [Fact]
        public void SlidersChangeSaveRestoreAndReset()
        {
            using var s = new SceneFixture();
            s.OpenSettings("Tracking");
            // Eyes 0.6 open for 30 frames give about half a blink at the default sensitivity;
            // after sensitivity 0.4 the same input must reach a full blink.
            s.Track(left: 0.6f, right: 0.6f, frames: 30);
            float halfOpen = Weight(s, BlendShapePreset.Blink);
            Assert.InRange(halfOpen, 0.4f, 0.6f);
            s.Run("set Canvas/Settings/Tracking/BlinkSensitivity 0.4");
            s.Track(left: 0.6f, right: 0.6f, frames: 30);
            Assert.InRange(Weight(s, BlendShapePreset.Blink), 0.99f, 1f);

            s.Run("set Canvas/Settings/Tracking/Smooth 0.9");
            // With Smooth at 0.9 a single frame at yaw 30 moves the target only 1 to 5 degrees;
            // with Smooth 0 the same single frame reaches 29 to 31.
            s.Track(yaw: 30, frames: 1);
            Assert.InRange(Yaw(s), 1f, 5f);
            s.Run("set Canvas/Settings/Tracking/Smooth 0", "set Canvas/Settings/Tracking/GazeOffsetX 1.5");
            s.Track(yaw: 30, frames: 1);
            Assert.InRange(Yaw(s), 29f, 31f);
            // GazeOffsetX was set to 1.5, yet gazeCenter.x must read 0.5, here and again after the
            // restart.
            Assert.Equal(0.5f, s.Get<OpenSeeVRMDriver>("Driver").gazeCenter.x, 3);

            s.Run("click Canvas/Settings/Tabs/General", "set Canvas/Settings/General/Drift on");
            // Sixty calls of 10 frames, 600 frames at yaw 30, with drift on must pull the target
            // back within 3 degrees of centre.
            for (int i = 0; i < 60; i++) s.Track(yaw: 30, frames: 10);
            Assert.InRange(Yaw(s), -3f, 3f);
            s.Run("click Canvas/Settings/Tabs/Tracking");
            // The saved text is checked only after 90 more frames; it must hold the slider values
            // as written, with Drift stored as 1.
            s.Frames(90);
            Assert.Contains("BlinkSensitivity=0.4\n", s.Settings);
            Assert.Contains("Smooth=0\n", s.Settings);
            Assert.Contains("Drift=1", s.Settings);

            // After Restart the slider, the threshold 0.65 derived from sensitivity 0.4, the drift
            // flag and the gaze centre must all come back from the saved settings.
            s.Restart();
            Assert.Equal(0.4f, s.Get<Slider>("Canvas/Settings/Tracking/BlinkSensitivity").value);
            Assert.Equal(0.65f, s.Get<OpenSeeVRMDriver>("Driver").eyeClosedThreshold, 3);
            Assert.True(s.Get<OpenSeeIKTarget>("IKTargetWrapper/IKTarget").driftBack);
            Assert.Equal(0.5f, s.Get<OpenSeeVRMDriver>("Driver").gazeCenter.x, 3);
            s.OpenSettings("Tracking");
            var handle = "Canvas/Settings/Tracking/BlinkSensitivity/Handle Slide Area/Handle";
            // Two clicks on the blink slider's handle must leave its value at 0.15.
            s.Run("click " + handle);
            s.Run("click " + handle);
            Assert.Equal(0.15f, s.Get<Slider>("Canvas/Settings/Tracking/BlinkSensitivity").value);
        }

        [Fact]
        public void BadPacketsAreDroppedAndReceivingGoesOn()
        {
            using var s = new SceneFixture();
            var receiver = s.Get<OpenSee.OpenSee>("OpenSee");
            // One valid packet and damaged copies: its first 50 bytes alone, and clones with the
            // byte at offset 84 or at offset 0 overwritten; the fourth packet sent is built with
            // points: 10.
            var good = Tracker.Packet(0, 5, 640, 480, 0, 0, 1, 1, 0, 0, 0, 0, 0);
            var badCount = (byte[])good.Clone();
            badCount[84] = 200;
            var badFace = (byte[])good.Clone();
            badFace[0] = 99;
            using var udp = new UdpClient();
            foreach (var p in new[] { good[..50], badCount, badFace, Tracker.Packet(0, 5, 640, 480, 0, 0, 1, 1, 0, 0, 0, 0, 0, points: 10) })
                udp.Send(p, p.Length, "127.0.0.1", receiver.listenPort);
            // Polls up to 200 times with 5 ms sleeps, about one second, until all four drops are
            // counted.
            for (int i = 0; i < 200 && receiver.droppedPackets < 4; i++) Thread.Sleep(5);
            Assert.Equal(4, receiver.droppedPackets);
            // No packet was accepted, so trackingData is still null before Track sends valid data.
            Assert.Null(receiver.trackingData);
            s.Track(yaw: 10);
            Assert.Equal(640f, receiver.GetOpenSeeData(0).cameraResolution.x);
            // Face 0 then carries 68 points, and there is no data for face 1.
            Assert.Equal(68, receiver.GetOpenSeeData(0).points.Length);
            Assert.Null(receiver.GetOpenSeeData(1));
        }

        [Fact]
        public void PacketParsingKeepsEveryField()
        {
            // Each positional argument is matched to one parsed field: id 3, time 12.5, resolution
            // 1280x720, rotation 10 and 20 degrees on x and y, eye openness 0.3 and 0.7, gaze
            // (0.1, -0.2), then mouth open, mouth wide and right eyebrow.
            var d = OpenSee.OpenSee.OpenSeeData.Parse(Tracker.Packet(3, 12.5, 1280, 720, 10, 20, 0.3f, 0.7f, 0.1f, -0.2f, 0.4f, 0.5f, 0.6f));
            Assert.Equal(3, d.id);
            Assert.Equal(12.5, d.time);
            Assert.Equal(new Vector2(1280, 720), d.cameraResolution);
            Assert.Equal(10f, d.rotation.eulerAngles.x, 2);
            Assert.Equal(20f, d.rotation.eulerAngles.y, 2);
            Assert.Equal((0.3f, 0.7f, 0.4f, 0.5f, 0.6f), (d.leftEyeOpen, d.rightEyeOpen, d.mouthOpen, d.mouthWide, d.eyebrowRight));
            Assert.Equal(new Vector2(0.1f, -0.2f), d.gaze);
        }

        [Fact]
        public void BlinkLinkingAndWinking()
        {
            using var s = new SceneFixture();
            var driver = s.Get<OpenSeeVRMDriver>("Driver");
            // Blink smoothing 0 lets one Track call set the weights outright, so exact values can
            // be asserted.
            driver.blinkSmoothing = 0;
            // With blinks linked, one eye at 0.1 and the other at 0.95 still close both through
            // Blink; once winking is allowed the same input moves only Blink_L.
            s.Track(left: 0.1f, right: 0.95f);
            Assert.Equal(1f, Weight(s, BlendShapePreset.Blink));
            driver.allowWinking = true;
            s.Track(left: 0.1f, right: 0.95f);
            Assert.Equal((0f, 1f, 0f), (Weight(s, BlendShapePreset.Blink), Weight(s, BlendShapePreset.Blink_L), Weight(s, BlendShapePreset.Blink_R)));
            driver.linkBlinks = false;
            driver.allowWinking = false;
            s.Track(left: 0.6f, right: 0.95f);
            Assert.InRange(Weight(s, BlendShapePreset.Blink_L), 0.5f, 0.6f);
            // Looking down 30 degrees with both eyes at 0.4 leaves Blink_L at 0.
            s.Track(pitch: 30, left: 0.4f, right: 0.4f);
            Assert.Equal(0f, Weight(s, BlendShapePreset.Blink_L));
            driver.autoBlinkLookingDown = true;
            float most = 0;
            // Automatic blinks come and go, so the highest Blink weight over 400 single frames is
            // kept; it must pass 0.9 although the eyes are reported open.
            for (int i = 0; i < 400; i++) { s.Track(pitch: 30, left: 0.95f, right: 0.95f, frames: 1); most = Mathf.Max(most, Weight(s, BlendShapePreset.Blink)); }
            Assert.True(most > 0.9f);
        }

        [Fact]
        public void SavedSliderValuesAreKeptInRange()
        {
            using var s = new SceneFixture(false);
            // Values outside the slider ranges, written before Restart so start-up reads them; the
            // asserts give where each ends, such as BlinkSensitivity -1 giving threshold 0.25 and
            // DriftSpeed 5 leaving the slider at 30.
            File.WriteAllText(Path.Combine(s.DataPath, "settings.ini"), "BlinkSensitivity=-1\nDriftSpeed=5\nMouthSmoothing=3\nBlinkSmoothing=0.001\nMouthSensitivity=-2\n");
            s.Restart();
            var driver = s.Get<OpenSeeVRMDriver>("Driver");
            Assert.Equal(0.25f, driver.eyeClosedThreshold, 3);
            Assert.Equal(0.3f, s.Get<OpenSeeIKTarget>("IKTargetWrapper/IKTarget").driftFactor, 3);
            Assert.Equal(30f, s.Get<Slider>("Canvas/Settings/Tracking/DriftSpeed").value, 3);
            Assert.Equal(1f, driver.mouthSmoothing);
            Assert.Equal(0.005f, driver.blinkSmoothing, 3);
            Assert.Equal((1f, 1f), (driver.mouthStabilizer, driver.mouthStabilizerWide));
        }
    }
}
