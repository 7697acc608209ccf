/*
 * Checks the Camera settings page through the same text-command fixture. It covers loading,
 * restoring and unloading a background image, the fallback for files that are not images, saving
 * the virtual-camera toggles, and running the driver install and uninstall scripts. Dialog answers
 * are queued on PlayerConsole before the click that opens the dialog. Results are read from the
 * components, from the settings text and from the list of webcam devices.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class OutputTests
    {
        const string P = "Canvas/Settings/Camera/";

        static SceneFixture Open()
        {
            var s = new SceneFixture();
            s.OpenSettings("Camera");
            return s;
        }

        /// <summary>
        /// Queues the answers before running the command, so every dialog the command opens reads
        /// them in order. It returns the command's output.
        /// </summary>
        static string Answer(SceneFixture s, string line, params string[] answers)
        {
            foreach (var a in answers) PlayerConsole.Feed(a);
            return s.Run(line);
        }

        /// <summary>
        /// A width above 0 writes a real PNG of width×2 pixels, and a width of 0 writes three bytes
        /// that cannot be read as an image.
        /// </summary>
        static string Image(SceneFixture s, string name, int width)
        {
            var file = Path.Combine(s.DataPath, name);
            var tex = new Texture2D(width, 2);
            File.WriteAllBytes(file, width > 0 ? tex.EncodeToPNG() : new byte[] { 1, 2, 3 });
            return file;
        }

        static Texture Background(SceneFixture s) { return s.Get<AlphaDilateCommandBuffer>("CameraAnchor/MainCamera").background; }

        [Fact]
        public void BackgroundLoadsIsRestoredAndUnloads()
        {
            using var s = Open();
            var file = Image(s, "bg.png", 6);
            // The click opens a file dialog titled "Load image", which the queued path answers.
            Assert.Contains("open file: Load image", Answer(s, "click " + P + "Image/Background", file));
            Assert.True(s.Find(P + "Image/BackgroundPreview").activeSelf);
            Assert.Equal(6, Background(s).width);
            Assert.Contains("BackgroundFile=" + file, s.Settings);
            s.Restart();
            s.OpenSettings("Camera");
            Assert.Equal(6, Background(s).width);
            Assert.Equal(6, s.Get<Image>(P + "Image/BackgroundPreview").sprite.texture.width);
            s.Run("click " + P + "Image/BackgroundUnload");
            // Unloading puts the component's blackTex back as the camera background.
            Assert.Equal(s.Get<LoadBackground>(P + "Image/Background").blackTex, Background(s));
            Assert.False(s.Find(P + "Image/BackgroundPreview").activeSelf);
            Assert.Contains("BackgroundFile=\n", s.Settings);
        }

        [Fact]
        public void NonImageShowsTheErrorBoxAndFallsBackToBlack()
        {
            using var s = Open();
            Answer(s, "click " + P + "Image/Background", Image(s, "ok.png", 6));
            // The second answer, "ok", closes the error box. The earlier good image is dropped as
            // well, so the background goes back to the 1-pixel-wide texture and the saved file is
            // cleared.
            Assert.Contains("Loading image failed.", Answer(s, "click " + P + "Image/Background", Image(s, "bad.png", 0), "ok"));
            Assert.Equal(1, Background(s).width);
            Assert.False(s.Find(P + "Image/BackgroundUnload").activeSelf);
            Assert.Contains("BackgroundFile=\n", s.Settings);
        }

        [Fact]
        public void UnreadableSavedBackgroundIsForgottenAtStart()
        {
            using var s = Open();
            // The camera page is opened first, which creates the data folder used for the bad file
            // before Restart reads the settings.
            File.WriteAllText(Path.Combine(s.DataPath, "settings.ini"), "BackgroundFile=" + Image(s, "bad.png", 0) + "\n");
            s.Restart();
            s.OpenSettings("Camera");
            Assert.Equal(1, Background(s).width);
            Assert.Contains("BackgroundFile=\n", s.Settings);
        }

        [Fact]
        public void VirtualCameraKeepEnabledIsSavedAndOffClearsIt()
        {
            using var s = Open();
            s.Run("set " + P + "VirtualCamera/VirtualCam on");
            s.Run("set " + P + "VirtualCamera/KeepEnabled on");
            Assert.Contains("KeepVirtualCamEnabled=1", s.Settings);
            s.Restart();
            s.OpenSettings("Camera");
            Assert.True(s.Get<Toggle>(P + "VirtualCamera/VirtualCam").isOn);
            // With both toggles saved as on, the capture component is enabled again at start.
            Assert.True(s.Get<UnityCapture>("CameraAnchor/MainCamera").enabled);
            s.Run("set " + P + "VirtualCamera/VirtualCam off");
            Assert.False(s.Get<UnityCapture>("CameraAnchor/MainCamera").enabled);
            Assert.Contains("KeepVirtualCamEnabled=0", s.Settings);
        }

        static bool Registered() { return WebCamTexture.devices.Any(d => d.name == "VSeeFaceCamera"); }

        /// <summary>Clicks the button and lets frames pass (the script runs meanwhile) until the other button shows.</summary>
        static void RunScript(SceneFixture s, string button, string other)
        {
            s.Run("click " + P + "VirtualCamera/Driver/" + button);
            var shown = s.Find(P + "VirtualCamera/Driver/" + other);
            for (int i = 0; i < 3000 && !shown.activeSelf; i++) { System.Threading.Thread.Sleep(1); s.Frames(1); }
        }

        [Fact]
        public void InstallRegistersTheCameraAndUninstallRemovesIt()
        {
            using var s = Open();
            // The finally block deletes Devices.txt under StreamingAssets/UnityCapture, so a
            // failed test does not leave a registered device behind.
            try
            {
                Assert.False(s.Find(P + "VirtualCamera/Driver/Uninstall").activeSelf);
                RunScript(s, "Install", "Uninstall");
                Assert.True(Registered());
                Assert.True(s.Find(P + "VirtualCamera/Driver/Uninstall").activeSelf);
                Assert.False(s.Find(P + "VirtualCamera/Driver/Install").activeSelf);
                RunScript(s, "Uninstall", "Install");
                Assert.False(Registered());
                Assert.True(s.Find(P + "VirtualCamera/Driver/Install").activeSelf);
            }
            finally { File.Delete(Path.Combine(Application.streamingAssetsPath, "UnityCapture", "Devices.txt")); }
        }
    }
}
