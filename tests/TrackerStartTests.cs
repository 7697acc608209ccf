/*
 * Tests the start screen and the tracker launcher end to end. Starting writes the tracker's
 * command line to Player.log and saves the choices made. A tracker that dies is reported and
 * Restart mends it, and the benchmark sets model and frame rate from the rates it measures.
 * Network mode listens on a typed port, blink options follow the model, and a second running copy
 * on the same camera follows the first copy's tracker. Started builds the scene after the tutorial
 * with the given settings lines, and WaitForData waits for the receiver's packet count to rise,
 * then runs two frames.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using OpenSee;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Tracker = FaceTracker.Program;

namespace Tests
{
    public class TrackerStartTests
    {
        static SceneFixture Started(string settings = "")
        {
            var s = new SceneFixture(settings);
            return s;
        }

        static string Log(SceneFixture s) { return File.ReadAllText(Path.Combine(s.DataPath, "Player.log")); }

        static void WaitForData(SceneFixture s)
        {
            var receiver = s.Get<OpenSee.OpenSee>("OpenSee");
            int before = receiver.receivedPackets;
            // Polls up to 500 times at 10 ms, about five seconds; the assert fails if no packet
            // arrived in that time.
            for (int i = 0; i < 500 && receiver.receivedPackets <= before; i++) Thread.Sleep(10);
            s.Frames(2);
            Assert.True(receiver.receivedPackets > before);
        }

        static OpenSeeLauncher Launcher(SceneFixture s) { return s.Get<OpenSeeLauncher>("Tracker"); }

        /// <summary>A tracker stand-in that only answers the benchmark with the given rates for models 3 down to -3.</summary>
        static string FakeBenchmark(SceneFixture s, params float[] rates)
        {
            // The script prints one line per model from 3 down to -3, so rates[0] belongs to model
            // 3 and rates[6] to model -3. Invariant formatting keeps a dot as the decimal point,
            // and the file must be executable to be launched.
            string path = Path.Combine(s.DataPath, "bench.sh"), script = "#!/bin/sh\n";
            for (int m = 0; m < 7; m++) script += FormattableString.Invariant($"echo model {3 - m} fps {rates[m]}\n");
            File.WriteAllText(path, script);
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return path;
        }

        [Fact]
        public void StartRunsTheTrackerWithTheChosenOptionsAndTheChoicesComeBack()
        {
            // BestModelThreads1 stored as 3 reaches the command line as --max-threads 3.
            using var s = Started("BestModelThreads1=3\n");
            s.Run("set Canvas/StartScreen/Camera 1", "set Canvas/StartScreen/Mode 2", "set Canvas/StartScreen/FPS 6", "set Canvas/StartScreen/Model 2");
            s.Run("click Canvas/StartScreen/Start");
            WaitForData(s);
            // With these choices the log shows -c 0, a 1280x720 mode and -F 24, and the port is
            // whatever the receiver listens on.
            Assert.Contains("-c 0 --ip 127.0.0.1 --port " + s.Get<OpenSee.OpenSee>("OpenSee").listenPort + " -W 1280 -H 720 -F 24 -D 1 --max-threads 3 --model 2 --gaze-tracking 1", Log(s));
            Assert.True(s.Find("Canvas/Main").activeSelf);
            Assert.False(s.Find("Canvas/StartScreen").activeSelf);
            // The chosen mode is saved under a key built from the hashed camera name.
            Assert.Contains("CameraCapability" + Utility.HashString("Stand-in Camera") + "=2", s.Settings);

            s.Restart();
            // After a restart all four dropdowns show the saved choices.
            Assert.Equal(1, s.Get<Dropdown>("Canvas/StartScreen/Camera").value);
            Assert.Equal(2, s.Get<Dropdown>("Canvas/StartScreen/Mode").value);
            Assert.Equal("24 fps", s.Get<Dropdown>("Canvas/StartScreen/FPS").captionText.text);
            Assert.Equal(2, s.Get<Dropdown>("Canvas/StartScreen/Model").value);
        }

        [Fact]
        public void FaceTrackingToggleStopsAndStartsADeadTrackerIsReportedAndRestartMendsIt()
        {
            // An invalid --fps value makes the tracker die, so the loop waits up to two seconds
            // for trackerAlive to drop, and the error panel then shows.
            using var s = Started("TrackerCommandlineExtraOptions=--fps x\n");
            s.Run("set Canvas/StartScreen/Camera 1");
            s.Run("click Canvas/StartScreen/Start");
            for (int i = 0; i < 100 && Launcher(s).trackerAlive; i++) Thread.Sleep(20);
            s.Frames(1);
            Assert.True(s.Find("Canvas/Main/TrackerError").activeSelf);

            // The valid option is written both to the file and to the store's memory copy, so the
            // two agree when Restart launches the tracker again.
            File.AppendAllText(Path.Combine(s.DataPath, "settings.ini"), "TrackerCommandlineExtraOptions=--fps 20\n");
            VSFConfig.SetConfig("TrackerCommandlineExtraOptions", "--fps 20");
            s.Run("click Canvas/Main/Restart");
            WaitForData(s);
            Assert.False(s.Find("Canvas/Main/TrackerError").activeSelf);

            // Turning face tracking off keeps the tracker alive for four frames and stops it
            // within three more, with no error shown; turning it on again has it running within
            // seven frames.
            s.Run("set Canvas/Main/FaceTracking off");
            s.Frames(4);
            Assert.True(Launcher(s).trackerAlive);
            s.Frames(3);
            Assert.False(Launcher(s).trackerAlive);
            Assert.False(s.Find("Canvas/Main/TrackerError").activeSelf);
            s.Run("set Canvas/Main/FaceTracking on");
            s.Frames(7);
            Assert.True(Launcher(s).trackerAlive);
        }

        [Fact]
        public void BenchmarkShowsResultsAndAppliesTheRecommendation()
        {
            using var s = Started();
            // Tuner runs the benchmark; six frames later the results panel shows its
            // recommendation, and FPS is set to 24 and saved as RecommendedFPS.
            s.Run("set Canvas/StartScreen/Camera 1", "click Canvas/StartScreen/Tuner");
            s.Frames(6);
            Assert.True(s.Find("Canvas/BenchmarkResults").activeSelf);
            Assert.Contains("Recommended: Best quality at 30 fps.", s.Run("tree Canvas/BenchmarkResults"));
            Assert.Matches("Lowest quality, fastest: [0-9.]+ fps", s.Get<TMPro.TextMeshProUGUI>("Canvas/BenchmarkResults/Results").text);
            Assert.Equal("24 fps", s.Get<Dropdown>("Canvas/StartScreen/FPS").captionText.text);
            Assert.Contains("RecommendedFPS=24", s.Settings);
        }

        [Theory]
        [InlineData(new float[] { 20, 24, 20, 20, 20, 20, 20 }, 2, "13 fps")]   // model 3 too slow for 12 fps, model 2 not
        [InlineData(new float[] { 5, 5, 5, 5, 11, 17, 12 }, 6, "12 fps")]       // slow threshold: model -2 at 17 / 1.4
        [InlineData(new float[] { 1, 1, 1, 1, 2, 1, 1 }, 5, "8 fps")]           // nothing fits: model -1 at no less than 8 fps
        public void BenchmarkRecommendationFollowsTheThresholds(float[] rates, int modelValue, string fps)
        {
            using var s = Started();
            s.Run("set Canvas/StartScreen/Camera 1");
            // exePath points at the script so that the benchmark reads the given rates instead of
            // measuring them.
            Launcher(s).exePath = FakeBenchmark(s, rates);
            s.Run("click Canvas/StartScreen/Tuner");
            s.Frames(6);
            Assert.Equal(modelValue, s.Get<Dropdown>("Canvas/StartScreen/Model").value);
            Assert.Equal(fps, s.Get<Dropdown>("Canvas/StartScreen/FPS").captionText.text);
        }

        [Fact]
        public void NetworkTrackingShowsAddressFieldsAndTakesATrackerFromElsewhere()
        {
            using var s = Started();
            s.Run("set Canvas/StartScreen/Camera 2");
            // Camera entry 2 is network tracking: the mode dropdown is hidden and the address
            // fields are shown.
            Assert.False(s.Find("Canvas/StartScreen/Mode").activeSelf);
            Assert.True(s.Find("Canvas/StartScreen/IP").activeSelf);
            s.Run("set Canvas/StartScreen/Port 40123", "click Canvas/StartScreen/Start");
            Assert.Equal(40123, s.Get<OpenSee.OpenSee>("OpenSee").listenPort);
            // No tracker is launched locally in this mode; an outside tracker process sends to
            // port 40123 instead.
            Assert.False(Launcher(s).trackerAlive);
            using var tracker = Process.Start(new ProcessStartInfo(Path.Combine(Application.streamingAssetsPath, "Binary", "facetracker.exe"), "--port 40123") { RedirectStandardOutput = true });
            try
            {
                WaitForData(s);
                // Thirty frames with short sleeps let the packets turn the head target; DeltaAngle
                // reads 360 as 0, so only a real turn passes.
                for (int i = 0; i < 30; i++) { Thread.Sleep(20); s.Frames(1); }
                Assert.NotEqual(0f, Mathf.DeltaAngle(0, s.Find("IKTargetWrapper/IKTarget").transform.localEulerAngles.y));
                Assert.False(s.Find("Canvas/Main/TrackerError").activeSelf);
                // The face tracking toggle is hidden while tracking comes from the network.
                Assert.False(s.Find("Canvas/Main/FaceTracking").activeSelf);
            }
            finally { tracker.Kill(); }
            // The port is saved and used again after a restart.
            Assert.Contains("Port=40123", s.Settings);
            s.Restart();
            Assert.Equal(40123, s.Get<OpenSee.OpenSee>("OpenSee").listenPort);
        }

        [Fact]
        public void BlinkTogglesFollowTheModelAndAreSaved()
        {
            using var s = Started();
            // Before a model is chosen, SmartWink is hidden and LinkBlinks is on; choosing model
            // entry 0 saves Model=-1.
            Assert.False(s.Find("Canvas/Settings/Tracking/SmartWink").activeSelf);
            Assert.True(s.Get<Toggle>("Canvas/Settings/Tracking/LinkBlinks").isOn);
            s.Run("set Canvas/StartScreen/Camera 1", "set Canvas/StartScreen/Model 0");
            Assert.Contains("Model=-1", s.Settings);

            s.Restart();
            var driver = s.Get<OpenSeeVRMDriver>("Driver");
            // After a restart with that model, SmartWink is shown, LinkBlinks starts off and the
            // driver allows winking; LinkBlinks is then saved under its own key for this model.
            Assert.True(s.Find("Canvas/Settings/Tracking/SmartWink").activeSelf);
            Assert.False(s.Get<Toggle>("Canvas/Settings/Tracking/LinkBlinks").isOn);
            Assert.True(driver.allowWinking);
            s.OpenSettings();
            s.Run("click Canvas/Settings/Tabs/Tracking", "set Canvas/Settings/Tracking/SmartWink off", "set Canvas/Settings/Tracking/LinkBlinks on");
            Assert.Contains("SmartWink=0", s.Settings);
            Assert.Contains("WinkEnabledModelLinkBlinks=1", s.Settings);
            Assert.True(driver.linkBlinks);
            // Auto blink hides LinkBlinks and is saved.
            s.Run("set Canvas/Settings/Tracking/AutoBlink on");
            Assert.True(driver.autoBlink);
            Assert.False(s.Find("Canvas/Settings/Tracking/LinkBlinks").activeSelf);
            Assert.Contains("AutoBlink=1", s.Settings);
        }

        [Fact]
        public void ModelMinusOneDropsGazeAndPriorityIsPassedOn()
        {
            using var s = Started();
            // Model entry 5 sets modelValue to -1, which limits the point display to 30 points and
            // sends --gaze-tracking 0; HighPriority on adds --priority 3.
            s.Run("set Canvas/StartScreen/Camera 1", "set Canvas/StartScreen/Model 5");
            Assert.Equal(-1, s.Get<SwitchTrackerOptions>("Tracker").modelValue);
            Assert.True(s.Get<OpenSeeShowPoints>("Tracker").only30Points);
            s.OpenSettings();
            s.Run("click Canvas/Settings/Tabs/Tracking", "set Canvas/Settings/Tracking/HighPriority on", "click Canvas/StartScreen/Start");
            Assert.Contains("--model -1 --gaze-tracking 0", Log(s));
            Assert.Contains("--priority 3", Log(s));
            Assert.Contains("HighPriority=1", s.Settings);
        }

        [Fact]
        public void TwoCopiesOnOneCameraShareOneTrackerAndTheFollowerTakesOverWhenTheFirstQuits()
        {
            using var s = Started();
            // A second process of the program runs on its own data folder after the tutorial, and
            // takes its console lines from its redirected input.
            string data = Path.Combine(s.DataPath, "copy");
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "settings.ini"), "TutorialDone=1\n");
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Start.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            info.Environment["UNITY_PERSISTENT_DATA_PATH"] = data;
            using var first = Process.Start(info);
            // Both output streams are read asynchronously so the child cannot block on a full
            // pipe.
            first.ErrorDataReceived += (o, e) => { };
            first.BeginErrorReadLine();
            first.BeginOutputReadLine();
            first.StandardInput.Write("wait 5\nset Canvas/StartScreen/Camera 1\nwait 1\nclick Canvas/StartScreen/Start\nwait 600\nquit\n");
            first.StandardInput.Close();
            string firstLog = Path.Combine(data, "Player.log");
            // Waits up to about 20 s for the first copy to log that it started its tracker, so
            // that copy leads.
            for (int i = 0; i < 1000 && !(File.Exists(firstLog) && File.ReadAllText(firstLog).Contains("Starting face tracker")); i++) Thread.Sleep(20);

            // This copy follows: the first copy forwards its tracker's packets.
            s.Run("set Canvas/StartScreen/Camera 1");
            s.Run("click Canvas/StartScreen/Start");
            // Rate runs 100 frames with short sleeps and then reads the rate text, which must show
            // a non-zero TR value and 640x480 while this copy logs that it is tracked by another
            // copy and starts no tracker of its own.
            string Rate() { for (int i = 0; i < 100; i++) { Thread.Sleep(10); s.Frames(1); } return s.Run("tree Canvas/Rate"); }
            WaitForData(s);
            Assert.Matches("TR\t[1-9][0-9]*\\\\n640x480", Rate());
            Assert.Contains("tracked by another copy", Log(s));
            Assert.DoesNotContain("Starting face tracker", Log(s));
            Assert.False(s.Find("Canvas/Main/TrackerError").activeSelf);

            // When the first quits, this copy leads with no tracker of its own until Restart starts one.
            first.WaitForExit();
            // Runs up to 400 frames for the error panel to appear after the first copy exits;
            // Restart then makes this copy start its own tracker.
            for (int i = 0; i < 400 && !s.Find("Canvas/Main/TrackerError").activeSelf; i++) s.Frames(1);
            Assert.True(s.Find("Canvas/Main/TrackerError").activeSelf);
            s.Run("click Canvas/Main/Restart");
            WaitForData(s);
            Assert.Contains("Starting face tracker", Log(s));
            Assert.Matches("TR\t[1-9][0-9]*\\\\n640x480", Rate());
            Assert.False(s.Find("Canvas/Main/TrackerError").activeSelf);
        }
    }
}
