/*
 * Drives the built scene through console lines to test expression calibration, the quit check,
 * factory reset, window size and frame rate, profiler capture and the expression model itself.
 * Start resets QuitCheck's static fields, builds the scene, turns on full detection and opens the
 * tab asked for. Face writes one tracking sample straight into the receiver's trackingData and
 * runs a frame. Record feeds such samples while the detector records them under an expression
 * name. Answer queues replies with PlayerConsole.Feed before running a line, so any dialogs that
 * line opens take those replies in order.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using OpenSee;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class SystemTests
    {
        const string Cal = "Canvas/Settings/Expressions/Calibration/";
        const string Gen = "Canvas/Settings/General/";
        /// <summary>
        /// A timestamp advanced by 1/30 for each face sample, so each sample is newer than the one
        /// before; being static, it keeps rising across tests.
        /// </summary>
        static double clock = 1;

        static SceneFixture Start(string tab = "Expressions")
        {
            // QuitCheck keeps its state in static fields that outlive a fixture, so phase, once
            // and dirty are put back to 0, true and false before each build.
            foreach (var (name, value) in new (string, object)[] { ("phase", 0), ("once", true), ("dirty", false) })
                typeof(QuitCheck).GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);
            var s = new SceneFixture();
            s.OpenSettings("Expressions");
            // Full detection is turned on from the Expressions tab first, whichever tab is opened
            // afterwards.
            s.Run("set Canvas/Settings/Expressions/Detection/Full on");
            s.OpenSettings(tab);
            return s;
        }

        static OpenSeeExpression Detector(SceneFixture s) { return s.Get<OpenSeeExpression>("OpenSeeExpression"); }

        /// <summary>One new tracking packet with the brows and mouth given, then a frame.</summary>
        static void Face(SceneFixture s, float brows, float mouth)
        {
            clock += 1.0 / 30;
            // Both eyes stay open and both brows take the same value, so only brows and mouth
            // differ between samples.
            var d = new OpenSee.OpenSee.OpenSeeData { time = clock, leftEyeOpen = 1, rightEyeOpen = 1, mouthOpen = mouth, eyebrowLeft = brows, eyebrowRight = brows };
            s.Get<OpenSee.OpenSee>("OpenSee").trackingData = new[] { d };
            s.Frames(1);
        }

        static void Record(SceneFixture s, string expression, float brows, float mouth, int n = 20)
        {
            var detector = Detector(s);
            detector.calibrationExpression = expression;
            detector.recording = true;
            // Brows shift by 0 to 0.06 over a cycle of four samples and the mouth by 0 to 0.04
            // over a cycle of three, giving a tight cluster rather than identical samples; sample
            // 5, for example, adds 0.02 to the brows and 0.04 to the mouth.
            for (int i = 0; i < n; i++) Face(s, brows + (i % 4) * 0.02f, mouth + (i % 3) * 0.02f);
            detector.recording = false;
        }

        static string Answer(SceneFixture s, string line, params string[] answers)
        {
            // Replies are queued before the line runs because the dialogs it opens read them
            // during that same Run.
            foreach (var a in answers) UnityEngine.PlayerConsole.Feed(a);
            return s.Run(line);
        }

        [Fact]
        public void TrainSaveLoadAndResetTheCalibration()
        {
            string file;
            using (var s = Start())
            {
                Record(s, "neutral", 0, 0);
                Record(s, "surprise", 0.8f, 0.7f);
                s.Run("click " + Cal + "Train");
                // Two well separated clusters train to an accuracy of 1.
                Assert.Equal("1", s.Get<Text>(Cal + "Accuracy").text);
                // An empty reply to the save dialog still logs the dialog, but no model file is
                // written.
                Assert.Contains("save file: Save OpenSeeExpression model", Answer(s, "click " + Cal + "SaveAs", ""));
                Assert.Empty(Directory.GetFiles(s.DataPath, "*.osemodel"));
                // The .osemodel extension is appended to the chosen name, and the full path is
                // stored as ModelFile.
                Answer(s, "click " + Cal + "SaveAs", Path.Combine(s.DataPath, "calib"));
                file = Path.Combine(s.DataPath, "calib.osemodel");
                Assert.Contains("ModelFile=" + file, s.Settings);
                // Once a file is known, Save needs no reply, and the angry samples recorded
                // afterwards show up in the file's bytes.
                Assert.True(s.Get<Button>(Cal + "Save").interactable);
                Record(s, "angry", -0.8f, 0);
                s.Run("click " + Cal + "Save");
                Assert.Contains("angry", System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(file)));

                s.Restart();
                s.OpenSettings("Expressions");
                // Loading the file after a restart brings back all three expressions in the order
                // they were recorded.
                Assert.Contains("open file: Load OpenSeeExpression model", Answer(s, "click " + Cal + "Load", file));
                Assert.Equal(new[] { "neutral", "surprise", "angry" }, Detector(s).GetExpressions());
                Assert.Contains("ModelFile=" + file, s.Settings);
                // Answering no to the reset confirmation keeps the three expressions; yes empties
                // them and leaves ModelFile with an empty value.
                Answer(s, "click " + Cal + "Reset", "no");
                Assert.Equal(3, Detector(s).GetExpressions().Count());
                Assert.Contains("message box: Confirm reset", Answer(s, "click " + Cal + "Reset", "yes"));
                Assert.Empty(Detector(s).GetExpressions());
                Assert.Contains("ModelFile=\n", s.Settings);
            }
        }

        [Fact]
        public void QuittingWithUnsavedCalibrationAsksFirst()
        {
            using var s = Start();
            Record(s, "neutral", 0, 0);
            s.Run("click " + Cal + "Train");
            // Quit is executed straight away while a trained model is unsaved, so it stays pending
            // until a reply arrives.
            PlayerConsole.Execute("quit");
            Assert.False(PlayerLoop.QuitRequested);
            // The replies say yes to saving and name the file; the model is then written and the
            // quit goes ahead.
            Assert.Contains("Unsaved data", Answer(s, "wait 0", "yes", Path.Combine(s.DataPath, "q")));
            Assert.True(File.Exists(Path.Combine(s.DataPath, "q.osemodel")));
            Assert.True(PlayerLoop.QuitRequested);

            using var t = Start();
            // Train runs here with no samples recorded, and answering no quits without writing any
            // model.
            t.Run("click " + Cal + "Train");
            Answer(t, "quit", "no");
            Assert.True(PlayerLoop.QuitRequested);
            Assert.Empty(Directory.GetFiles(t.DataPath, "*.osemodel"));

            using var u = Start();
            // With nothing trained, quit goes through after a frame and needs no reply.
            u.Run("quit");
            u.Frames(1);
            Assert.True(PlayerLoop.QuitRequested);
        }

        [Fact]
        public void FactoryResetRenamesTheSettingsAndQuits()
        {
            using var s = Start("General");
            // A non-default frame rate and an avatar list give the reset two files to rename.
            s.Run("set " + Gen + "TargetFramerate 30");
            File.WriteAllText(Path.Combine(s.DataPath, "avatarList.ini"), "a.vrm\n");
            // Answering no leaves the saved settings untouched.
            Answer(s, "click " + Gen + "FactoryReset", "no");
            Assert.Contains("TargetFramerate=30", s.Settings);
            // yes confirms and ok dismisses the done message; the next frame requests quit, and
            // both ini files are found renamed with the .factoryreset extension.
            Assert.Contains("Factory reset done", Answer(s, "click " + Gen + "FactoryReset", "yes", "ok"));
            s.Frames(1);
            Assert.True(PlayerLoop.QuitRequested);
            Assert.True(File.Exists(Path.Combine(s.DataPath, "settings.factoryreset")));
            Assert.True(File.Exists(Path.Combine(s.DataPath, "avatarList.factoryreset")));
            // After a restart the renamed settings no longer apply, so the frame rate is back at
            // 60.
            s.Restart();
            Assert.Equal(60, Application.targetFrameRate);
            Assert.Equal("60", s.Get<InputField>(Gen + "TargetFramerate").text);
        }

        [Fact]
        public void WindowSizeAndFrameRateAreAppliedSavedAndRestored()
        {
            using var s = Start("General");
            // Preset 3 is 1600x900, which the tree output reports first.
            s.Run("set " + Gen + "Resolution 3");
            Assert.StartsWith("window: 1600x900", s.Run("tree"));
            // Resolution 0 selects the custom fields, and Set applies the width and height typed
            // into them.
            s.Run("set " + Gen + "Resolution 0", "set " + Gen + "Custom/Width 1700", "set " + Gen + "Custom/Height 950", "click " + Gen + "Custom/Set");
            Assert.Equal((1700, 950), (Screen.width, Screen.height));
            s.Run("set " + Gen + "Resizable off", "set " + Gen + "TargetFramerate 25");
            s.Frames(2);
            // 25 fps gives a frame length of 1/25 = 0.04 s; turning VSync on overrides it with
            // 1/60.
            Assert.Equal(0.04f, Time.FrameLength, 4);
            s.Run("set " + Gen + "VSync/On on");
            Assert.Equal(1 / 60f, Time.FrameLength, 4);
            // Width and height are saved on consecutive lines.
            Assert.Contains("ResX=1700\nResY=950\n", s.Settings);
            Assert.Contains("ResizableWindow=0", s.Settings);

            s.Restart();
            s.OpenSettings("General");
            // After a restart the saved size, the resizable flag, VSync and the frame rate all
            // return; turning VSync off brings back the 0.04 s frame.
            Assert.Equal((1700, 950), (Screen.width, Screen.height));
            Assert.False(s.Get<Toggle>(Gen + "Resizable").isOn);
            Assert.True(s.Get<Toggle>(Gen + "VSync/On").isOn);
            Assert.Equal("25", s.Get<InputField>(Gen + "TargetFramerate").text);
            s.Run("set " + Gen + "VSync/Off on");
            s.Frames(2);
            Assert.Equal(0.04f, Time.FrameLength, 4);
        }

        [Fact]
        public void CtrlPCapturesThreeHundredFrames()
        {
            using var s = Start();
            // Ctrl+P is LeftControl held during a P key press; running 310 frames, more than 300,
            // shows that the capture stops at 300 lines.
            s.Run("hold LeftControl", "key P");
            s.Run("release LeftControl");
            s.Frames(310);
            // The capture goes to profilerData1.log in the data folder, and each line starts with
            // "frame".
            var lines = File.ReadAllLines(Path.Combine(s.DataPath, "profilerData1.log"));
            Assert.Equal(300, lines.Length);
            Assert.StartsWith("frame ", lines[0]);
        }

        [Fact]
        public void ModelRoundTripsAndABadFileChangesNothing()
        {
            using var s = Start();
            Record(s, "neutral", 0, 0);
            Record(s, "surprise", 0.8f, 0.7f);
            var detector = Detector(s);
            var bytes = detector.SaveToBytes();
            // Nine arbitrary bytes and a copy cut short by three bytes are both refused with
            // InvalidDataException, and the two expressions remain.
            Assert.Throws<InvalidDataException>(() => detector.LoadFromBytes(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }));
            Assert.Throws<InvalidDataException>(() => detector.LoadFromBytes(bytes.Take(bytes.Length - 3).ToArray()));
            Assert.Equal(2, detector.GetExpressions().Count());
            // Clearing neutral changes the model so the reload has something to restore; saving
            // again must then give identical bytes, and accuracy must return to 1.
            detector.calibrationExpression = "neutral";
            detector.ClearExpression();
            detector.LoadFromBytes(bytes);
            Assert.Equal(bytes, detector.SaveToBytes());
            Assert.Equal(1f, detector.accuracy);
        }

        [Fact]
        public void AccuracyIsHighForSeparableAndLowForMixedSamples()
        {
            using var s = Start();
            var detector = Detector(s);
            var rng = new System.Random(3);
            // Each sample holds Features values from c up to c+0.1, and seed 3 keeps the run
            // repeatable.
            Func<float, float[]> sample = c => Enumerable.Range(0, OpenSeeExpression.Features).Select(i => c + (float)rng.NextDouble() * 0.1f).ToArray();
            // Classes around 0 and 1 cannot overlap, so accuracy is 1.
            for (int i = 0; i < 30; i++) { detector.AddSample("a", sample(0)); detector.AddSample("b", sample(1)); }
            detector.TrainModel();
            Assert.Equal(1f, detector.accuracy);
            // c and d are drawn from the same range around 0.5, so once a and b are cleared the
            // model can only guess between them, and accuracy must fall to at most 0.75.
            for (int i = 0; i < 30; i++) { detector.AddSample("c", sample(0.5f)); detector.AddSample("d", sample(0.5f)); }
            detector.calibrationExpression = "a";
            detector.ClearExpression();
            detector.calibrationExpression = "b";
            detector.ClearExpression();
            detector.TrainModel();
            Assert.InRange(detector.accuracy, 0.01f, 0.75f);
        }

        [Fact]
        public void DetectionHoldsForTheStabilizerAndSimpleModeUsesRules()
        {
            using var s = Start();
            Record(s, "neutral", 0, 0);
            Record(s, "surprise", 0.8f, 0.7f);
            var detector = Detector(s);
            detector.TrainModel();
            // With a stabilizer of 3, a new expression must be seen in three frames in a row
            // before it is shown: two surprise frames keep neutral, and the third switches.
            detector.expressionStabilizer = 3;
            Face(s, 0, 0);
            Face(s, 0, 0);
            Face(s, 0, 0);
            Assert.Equal("neutral", detector.expression);
            Face(s, 0.8f, 0.7f);
            Face(s, 0.8f, 0.7f);
            Assert.Equal("neutral", detector.expression);
            Face(s, 0.8f, 0.7f);
            Assert.Equal("surprise", detector.expression);
            // Simple mode yields angry for low brows and a closed mouth even though angry was
            // never recorded.
            detector.simpleMode = true;
            detector.simpleSmoothing = 0.1f;
            for (int i = 0; i < 4; i++) Face(s, -0.9f, 0);
            Assert.Equal("angry", detector.expression);
        }

        [Fact]
        public void CustomSizesOutsideTheLimitsAreRefused()
        {
            using var s = Start("General");
            s.Run("set " + Gen + "Resolution 0");
            // Width 227, height 127, width 8193 and a non-number are each refused; the size stays
            // 1280x720 and the width field is reset to 1280, which makes 228 by 128 the smallest
            // size accepted.
            foreach (var (w, h) in new[] { ("227", "600"), ("1000", "127"), ("8193", "600"), ("x", "600") })
            {
                s.Run("set " + Gen + "Custom/Width " + w, "set " + Gen + "Custom/Height " + h, "click " + Gen + "Custom/Set");
                Assert.Equal((1280, 720), (Screen.width, Screen.height));
                Assert.Equal("1280", s.Get<InputField>(Gen + "Custom/Width").text);
            }
            // Setting a custom size turns Resizable back on, and settings.ini still holds
            // ResX=1280.
            s.Run("set " + Gen + "Resizable off");
            s.Run("set " + Gen + "Custom/Width 228", "set " + Gen + "Custom/Height 128", "click " + Gen + "Custom/Set");
            Assert.Equal((228, 128), (Screen.width, Screen.height));
            Assert.True(s.Get<Toggle>(Gen + "Resizable").isOn);
            Assert.Contains("ResX=1280", s.Settings);
        }
    }
}
