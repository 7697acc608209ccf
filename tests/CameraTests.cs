/*
 * Drives the camera settings panel through a SceneFixture by running scripted input commands, then
 * checks transforms, components and the saved settings text. Each test opens a fresh fixture with
 * the Camera tab showing, and can seed it with settings.ini content first. Frames are stepped
 * before saved text is read, because saving waits some frames after a change. Restart reloads the
 * scene from the data folder to prove a value persisted. The native capture counters are only
 * compared as differences across frame steps.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using MadGoat.SSAA;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class CameraTests
    {
        /// <summary>
        /// Running count of frames taken by the capture plugin for a device index; the byte counter
        /// below is checked to grow by one full frame buffer per counted frame.
        /// </summary>
        [DllImport("UnityCapturePlugin")] static extern long CaptureFrames(int device);
        [DllImport("UnityCapturePlugin")] static extern long CaptureBytes(int device);

        /// <summary>
        /// Prefix of the Camera tab's controls, prepended to every set and click target below.
        /// </summary>
        const string P = "Canvas/Settings/Camera/";

        /// <summary>
        /// With settings text, the file is written into the data folder and the scene restarted, so
        /// the new start reads it. The Camera tab is opened in both cases.
        /// </summary>
        static SceneFixture Open(string settings = null)
        {
            var s = new SceneFixture(settings == null);
            if (settings != null) { File.WriteAllText(Path.Combine(s.DataPath, "settings.ini"), settings); s.Restart(); }
            s.OpenSettings("Camera");
            return s;
        }

        /// <summary>
        /// Alt with a 320-pixel left drag (640 to 960) turns the anchor yaw from its default 180 to
        /// 270. One scroll step shrinks the anchor scale to 0.8. A 180-pixel middle drag downward
        /// (360 to 540) lowers the camera by 0.5.
        /// </summary>
        [Fact]
        public void MouseDragsOrbitZoomAndPan()
        {
            using var s = Open();
            var anchor = s.Find("CameraAnchor").transform;
            var cam = s.Find("CameraAnchor/MainCamera").transform;
            var pos = cam.localPosition;
            s.Run("mouse 640 360", "hold LeftAlt", "button 0 down");
            s.Run("mouse 960 360");
            s.Run("button 0 up");
            Assert.Equal(270f, anchor.localEulerAngles.y, 1);
            s.Run("scroll 1");
            Assert.Equal(0.8f, anchor.localScale.x, 3);
            s.Run("button 2 down");
            s.Run("mouse 960 540");
            s.Run("button 2 up", "release LeftAlt");
            Assert.Equal(pos.y - 0.5f, cam.localPosition.y, 3);
        }

        /// <summary>
        /// Slot 3 is chosen before the drag, so SaveCustom writes keys carrying that slot number.
        /// Loading no custom slot and resetting gives the default yaw 180, and reloading slot 3
        /// gives back 270. After ClearCustom the same slot resets to the default again.
        /// </summary>
        [Fact]
        public void CustomCameraSlotSavesUnderItsKeysAndLoads()
        {
            using var s = Open();
            var mouse = s.Get<MouseCamera>("CameraAnchor");
            var anchor = s.Find("CameraAnchor").transform;
            mouse.LoadCustom(true, 3);
            s.Run("mouse 640 360", "hold LeftAlt", "button 0 down");
            s.Run("mouse 960 360");
            s.Run("button 0 up", "release LeftAlt");
            mouse.SaveCustom();
            Assert.Contains("CustomCamera3RotX=90", s.Settings);
            Assert.Contains("CustomCamera3Scale=1", s.Settings);
            mouse.LoadCustom(false, 0);
            mouse.Reset();
            Assert.Equal(180f, anchor.localEulerAngles.y, 1);
            mouse.LoadCustom(true, 3);
            mouse.Reset();
            Assert.Equal(270f, anchor.localEulerAngles.y, 1);
            mouse.ClearCustom();
            mouse.LoadCustom(true, 3);
            mouse.Reset();
            Assert.Equal(180f, anchor.localEulerAngles.y, 1);
        }

        [Fact]
        public void FocalLengthAppliesSavesAndRestores()
        {
            using var s = Open();
            s.Run($"set {P}View/FocalLength 120");
            Assert.Equal(120f, s.Get<Camera>("CameraAnchor/MainCamera").focalLength);
            // Camera distance scales linearly with focal length: at 120 the expected local z is
            // -1.54 × 120 / 45.67093 ≈ -4.046.
            Assert.Equal(-1.54f * 120f / 45.67093f, s.Find("CameraAnchor/MainCamera").transform.localPosition.z, 3);
            // The save is deferred, so frames are stepped before the text is checked.
            s.Frames(90);
            Assert.Contains("FocalLength=120", s.Settings);
            s.Restart();
            Assert.Equal(120f, s.Get<Camera>("CameraAnchor/MainCamera").focalLength);
        }

        [Fact]
        public void FocalLengthOutOfRangeFallsBackToDefault()
        {
            // 1000 lies outside the accepted range, so start-up replaces it with the default 85
            // and writes that back to the file.
            using var s = Open("FocalLength=1000\n");
            Assert.Equal(85f, s.Get<Camera>("CameraAnchor/MainCamera").focalLength);
            Assert.Contains("FocalLength=85", s.Settings);
        }

        [Fact]
        public void OrientationSwitchesToPortraitAndBack()
        {
            using var s = Open();
            s.Run($"set {P}View/Orientation on");
            Assert.Equal(90f, s.Find("CameraAnchor/MainCamera").transform.localEulerAngles.z, 1);
            Assert.True(s.Get<MouseCamera>("CameraAnchor").landscape);
            s.Run($"set {P}View/Orientation off");
            Assert.Equal(Quaternion.identity, s.Find("CameraAnchor/MainCamera").transform.localRotation);
            Assert.False(s.Get<MouseCamera>("LightAnchor").landscape);
        }

        [Fact]
        public void LightSettingsApplyAndPersist()
        {
            using var s = Open();
            var light = s.Get<Light>("LightAnchor/Light");
            var anchor = s.Find("LightAnchor").transform;
            s.Run($"set {P}Light/Intensity 1.5", $"set {P}Light/AmbientIntensity 0.5", $"set {P}Light/Shadows on");
            Assert.Equal(1.5f, light.intensity);
            Assert.Equal(0.5f, RenderSettings.ambientIntensity);
            Assert.Equal(LightShadows.Soft, light.shadows);
            // Control with the same 320-pixel drag turns the light anchor to yaw 60, and the Save
            // button stores that rotation.
            s.Run("mouse 640 360", "hold LeftControl", "button 0 down");
            s.Run("mouse 960 360");
            s.Run("button 0 up", "release LeftControl", $"click {P}Light/Rotation/Save");
            Assert.Equal(60f, anchor.localEulerAngles.y, 1);
            // Frames let the deferred save finish before Restart, and the Light is then fetched
            // again from the reloaded scene.
            s.Frames(90);
            s.Restart();
            light = s.Get<Light>("LightAnchor/Light");
            Assert.Equal(1.5f, light.intensity);
            Assert.Equal(0.5f, RenderSettings.ambientIntensity);
            Assert.Equal(LightShadows.Soft, light.shadows);
            Assert.Equal(60f, s.Find("LightAnchor").transform.localEulerAngles.y, 1);
            // The panel is opened again after Restart before Reset is clicked; Reset returns the
            // yaw to 330 and rewrites the rotation key.
            s.OpenSettings("Camera");
            s.Run($"click {P}Light/Rotation/Reset");
            Assert.Equal(330f, s.Find("LightAnchor").transform.localEulerAngles.y, 1);
            Assert.Contains("LightRotationY=\n", s.Settings);
        }

        [Fact]
        public void PostProcessingValuesApplyPersistAndReset()
        {
            using var s = Open();
            var profile = s.Get<PostProcessVolume>("PostProcessing").sharedProfile;
            s.Run($"set {P}Image/PostProcessing/enabledSMAA off", $"set {P}Image/PostProcessing/enabledDoF on");
            Assert.True(s.Get<PostProcessVolume>("PostProcessing").enabled && profile.GetSetting<DepthOfField>().active);
            s.Run($"set {P}Image/PostProcessing/enabledBloom on", $"set {P}Image/PostProcessing/bloomIntensity 1.25");
            Assert.True(profile.GetSetting<Bloom>().active);
            Assert.Equal(1.25f, profile.GetSetting<Bloom>().intensity.value);
            s.Frames(90);
            Assert.Contains("PostProcessingSetup.bloomIntensity=1.25", s.Settings);
            // Two frames are stepped after Restart before the profile is read again, so the
            // restored values are in place.
            s.Restart();
            s.Frames(2);
            profile = s.Get<PostProcessVolume>("PostProcessing").sharedProfile;
            Assert.Equal(1.25f, profile.GetSetting<Bloom>().intensity.value);
            Assert.True(profile.GetSetting<Bloom>().active);
            s.OpenSettings("Camera");
            // ResetBloom brings intensity back to 0.5 in the profile, the saved text, the slider
            // and the slider's default at once.
            s.Run($"click {P}Image/PostProcessing/ResetBloom");
            Assert.Equal(0.5f, profile.GetSetting<Bloom>().intensity.value);
            Assert.Contains("PostProcessingSetup.bloomIntensity=0.5", s.Settings);
            Assert.Equal(0.5f, s.Get<Slider>($"{P}Image/PostProcessing/bloomIntensity").value);
            Assert.Equal(0.5f, s.Get<IDefaultableFloat>($"{P}Image/PostProcessing/bloomIntensity").GetDefault());
        }

        [Fact]
        public void AntiAliasQualityMapsAndOldKeyMigrates()
        {
            // The old key AntiAliasQuality=3 is migrated at start. It is rewritten as -1,
            // AntiAliasQualityLevel=2 is stored, and MSAA becomes 4 samples. Level 1 then gives 8,
            // and turning anti-aliasing off gives 0 and saves AntiAlias=0.
            using var s = Open("AntiAliasQuality=3\n");
            Assert.Equal(4, QualitySettings.antiAliasing);
            Assert.Contains("AntiAliasQuality=-1", s.Settings);
            Assert.Contains("AntiAliasQualityLevel=2", s.Settings);
            s.Run($"set {P}Image/AntiAliasQuality 1");
            Assert.Equal(8, QualitySettings.antiAliasing);
            s.Run($"set {P}Image/AntiAlias off");
            Assert.Equal(0, QualitySettings.antiAliasing);
            Assert.Contains("AntiAlias=0", s.Settings);
        }

        [Fact]
        public void ScreenshotsWriteUhdPngsNowLaterAndThroughForcedSsaa()
        {
            using var s = Open();
            // HOME is pointed at the fixture's data folder, so screenshots land under
            // Pictures/product name there. The finally block restores the old value for later
            // tests.
            var home = Environment.GetEnvironmentVariable("HOME");
            Environment.SetEnvironmentVariable("HOME", s.DataPath);
            try
            {
                var dir = Path.Combine(s.DataPath, "Pictures", Application.productName);
                s.Run("key S");
                s.Frames(1);
                var file = Directory.GetFiles(dir).Single();
                var png = File.ReadAllBytes(file);
                // PNG width and height are big-endian 32-bit values at byte offsets 16 and 20,
                // right after the signature and the IHDR chunk header; 3840×2160 is expected.
                Assert.Equal(3840, png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19]);
                Assert.Equal(2160, png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]);
                Assert.True(s.Find("Canvas").activeSelf);
                // Shift+S schedules a delayed shot. None is written within 150 frames, and it
                // appears within the next 40.
                s.Run("hold LeftShift", "key S");
                s.Run("release LeftShift");
                s.Frames(150);
                Assert.Single(Directory.GetFiles(dir));
                s.Frames(40);
                Assert.Equal(2, Directory.GetFiles(dir).Length);
                s.Get<MadGoatSSAA>("CameraAnchor/MainCamera").enabled = true;
                s.Run("key S");
                s.Frames(1);
                Assert.Equal(3, Directory.GetFiles(dir).Length);
            }
            finally { Environment.SetEnvironmentVariable("HOME", home); }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(4)]
        public void VirtualCameraSendsOutputFramesOnBothReadPathsAtEachWindowSize(int resolution)
        {
            using var s = Open();
            s.Run("click Canvas/Settings/Tabs/General", "set Canvas/Settings/General/Resolution " + resolution, "click Canvas/Settings/Tabs/Camera");
            var dilate = s.Find(P + "Image/Transparency").GetComponent<ToggleAlphaDilate>();
            var capture = s.Get<UnityCapture>("CameraAnchor/MainCamera");
            s.Run($"set {P}VirtualCamera/VirtualCam on");
            long frames = CaptureFrames(0), bytes = CaptureBytes(0);
            s.Frames(10);
            Assert.True(capture.lowLatency);
            Assert.Equal((1280, 720), (dilate.alphaDilate.exportRT.width, dilate.alphaDilate.exportRT.height));
            // In low-latency mode, 10 stepped frames must yield 8 to 10 captured frames. Each
            // frame carries 1280 × 720 × 4 bytes per pixel = 3,686,400 bytes, whatever the window
            // size setting.
            Assert.InRange(CaptureFrames(0) - frames, 8, 10);
            Assert.Equal((CaptureFrames(0) - frames) * 1280 * 720 * 4, CaptureBytes(0) - bytes);
            // The setting is saved immediately as CameraLowLatency=0, and 10 frames then give 9 to
            // 11 captures. Once the camera is off, at most one more frame is counted.
            s.Run($"set {P}VirtualCamera/LowLatency off");
            Assert.False(capture.lowLatency);
            Assert.Contains("CameraLowLatency=0", s.Settings);
            frames = CaptureFrames(0);
            s.Frames(10);
            Assert.InRange(CaptureFrames(0) - frames, 9, 11);
            s.Run($"set {P}VirtualCamera/VirtualCam off");
            frames = CaptureFrames(0);
            s.Frames(5);
            Assert.InRange(CaptureFrames(0) - frames, 0, 1);
        }
    }
}
