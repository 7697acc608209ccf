/*
 * Exercises audio lip sync end to end by driving a SceneFixture through console-style commands
 * ("set", "click", "tree" and key presses) on the settings panel's audio controls, then reading
 * the character's A mouth blend shape as the result. Sound comes from tone WAV files built by Wav:
 * one is queued for the file dialog with PlayerConsole.Feed, and others are named in
 * UNITY_MICROPHONE_FILE before Restart for the microphone tests. Restart also reloads the
 * settings. That lets tests check that panel values come back, and that values written straight
 * into settings.ini are clamped or replaced. One test calls OpenSeeVRMDriver.MouthWeights directly
 * and needs no scene.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using VRM;
using Xunit;

namespace Tests
{
    public class AudioTests
    {
        const string Panel = "Canvas/Settings/General/Audio/";

        /// <summary>A 16-bit mono WAV: a 900 Hz tone of the given amplitude for each half second.</summary>
        static string Wav(string folder, params float[] halves)
        {
            string path = Path.Combine(folder, "voice.wav");
            Directory.CreateDirectory(folder);
            // At 16000 samples a second each half second is 8000 samples: with halves 0.8 and 0
            // there are 16000 samples, 32000 data bytes and a RIFF size of 32036.
            int n = halves.Length * 8000;
            using var w = new BinaryWriter(File.Create(path));
            w.Write("RIFF".ToCharArray()); w.Write(36 + n * 2); w.Write("WAVEfmt ".ToCharArray());
            // PCM format 1, one channel, 16000 Hz, byte rate 32000 (16000 samples of 2 bytes),
            // 2-byte blocks of 16 bits.
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(16000); w.Write(32000); w.Write((short)2); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(n * 2);
            // i / 8000 picks the half a sample belongs to, and its amplitude scales the 16-bit
            // range, so 0.8 peaks near 26214.
            for (int i = 0; i < n; i++) w.Write((short)(halves[i / 8000] * 32767 * Math.Sin(2 * Math.PI * 900 * i / 16000.0)));
            return path;
        }

        static float A(SceneFixture s) { return s.Get<VRMBlendShapeProxy>("Character").GetValue(BlendShapeKey.CreateFromPreset(BlendShapePreset.A)); }
        static OpenSeeVRMDriver Driver(SceneFixture s) { return s.Get<OpenSeeVRMDriver>("Driver"); }
        /// <summary>
        /// Steps whole frames, so it stops at the first frame at or past the given time.
        /// </summary>
        static void Until(SceneFixture s, float time) { while (Time.time < time) s.Frames(1); }

        static SceneFixture LipSyncOn(params float[] microphone)
        {
            var s = new SceneFixture(false);
            // With no amplitudes the variable is removed, so no microphone file is named; it is
            // set before Restart.
            Environment.SetEnvironmentVariable("UNITY_MICROPHONE_FILE", microphone.Length > 0 ? Wav(Path.Combine(s.DataPath, "mic"), microphone) : null);
            s.Restart();
            s.OpenSettings();
            s.Run("set " + Panel + "LipSync on");
            return s;
        }

        [Fact]
        public void SoundFileLoopsWithGapMovesMouthAndStops()
        {
            using var s = LipSyncOn();
            string wav = Wav(Path.Combine(s.DataPath, "sounds"), 0.8f, 0f);
            // The path is queued before the click that opens the file dialog, whose filter the
            // click's output shows.
            PlayerConsole.Feed(wav);
            Assert.Contains("Audio files (*.ogg;*.wav)", s.Run("click " + Panel + "TestFile"));
            var source = s.Get<AudioSource>("AudioPlayer");
            while (source.clip == null) { System.Threading.Thread.Sleep(1); s.Frames(1); } // the file loads off the frame clock
            float t0 = Time.time;
            // The file is 1 s, a loud half then silence. The checks bracket one start between 2.9
            // and 3.4 s after loading and another between 6.9 and 7.4 s, with the mouth open in
            // the loud half and shut in the silent one.
            Until(s, t0 + 2.9f);
            Assert.False(source.isPlaying);
            Until(s, t0 + 3.4f);
            Assert.True(source.isPlaying);
            Assert.True(A(s) > 0.9f);
            Until(s, t0 + 4.2f);
            Assert.True(A(s) < 0.1f);
            Until(s, t0 + 6.9f);
            Assert.False(source.isPlaying);
            Until(s, t0 + 7.4f);
            Assert.True(A(s) > 0.9f);
            s.Run("click " + Panel + "Stop");
            s.Frames(30);
            Assert.False(source.isPlaying);
            // Equal to two decimals, checked 30 frames after Stop.
            Assert.Equal(0f, A(s), 2);
            Assert.Contains("AudioFileDirectory=" + Path.GetDirectoryName(wav), s.Settings);
        }

        [Fact]
        public void MicrophoneMovesMouthOffStopsHybridMixes()
        {
            using var s = LipSyncOn(0.8f, 0f);
            // With Hybrid off only the microphone drives A; later the tracked mouth of 0.9 leaves
            // it below 0.05, and with Hybrid on it lies between 0.8 and 0.9.
            s.Run("set " + Panel + "Hybrid off");
            s.Frames(20);
            Assert.True(A(s) > 0.9f);
            s.Run("set " + Panel + "LipSync off");
            // Turning lip sync off zeroes A at once, with no frame stepped.
            Assert.Equal(0f, A(s));
            // Removing the microphone file leaves only tracking data for the hybrid checks.
            Environment.SetEnvironmentVariable("UNITY_MICROPHONE_FILE", null);
            s.Run("set " + Panel + "LipSync on");
            for (int i = 0; i < 20; i++) s.Track(mouth: 0.9f);
            Assert.True(A(s) < 0.05f);
            s.Run("set " + Panel + "Hybrid on");
            for (int i = 0; i < 20; i++) s.Track(mouth: 0.9f);
            Assert.InRange(A(s), 0.8f, 0.9f);
        }

        [Fact]
        public void ExpressionWithMouthOffHoldsBackVisemes()
        {
            using var s = new SceneFixture(false);
            Environment.SetEnvironmentVariable("UNITY_MICROPHONE_FILE", Wav(Path.Combine(s.DataPath, "mic"), 0.8f));
            // The ini turns lip sync on and sets Mouthjoy=0; after Ctrl+Shift+F4 below, A must be
            // exactly 0 although the tone first opened it past 0.9.
            File.WriteAllText(Path.Combine(s.DataPath, "settings.ini"), "TutorialDone=1\nAudioLipSync=1\nMouthjoy=0\n");
            s.Restart();
            s.OpenSettings("Expressions");
            s.Frames(20);
            Assert.True(A(s) > 0.9f);
            s.Run("hold LeftControl", "hold LeftShift");
            s.Run("key F4");
            s.Run("release LeftControl", "release LeftShift");
            s.Frames(20);
            Assert.Equal(0f, A(s));
        }

        [Fact]
        public void OptionsApplyAtOnceAndComeBack()
        {
            using var s = LipSyncOn();
            s.Run("set " + Panel + "OldProvider on", "set " + Panel + "Maximize off", "set " + Panel + "Gain 2",
                "set " + Panel + "Smoothing 0.5", "set " + Panel + "Strength 0.25");
            var d = Driver(s);
            Assert.Equal(OVRLipSync.ContextProviders.Original, d.provider);
            Assert.False(d.maximizeLipSync);
            // Strength 0.25 shows up as visemeFactor 0.75, one minus the strength; after Restart
            // all five values must come back from the saved settings.
            Assert.Equal((2f, 0.5f, 0.75f), (d.gain, d.visemeSmoothing, d.visemeFactor));
            s.Frames(80);
            s.Restart();
            d = Driver(s);
            Assert.True(d.lipSync);
            Assert.Equal(OVRLipSync.ContextProviders.Original, d.provider);
            Assert.False(d.maximizeLipSync);
            Assert.Equal((2f, 0.5f, 0.75f), (d.gain, d.visemeSmoothing, d.visemeFactor));
            // The tree line shows the slider's value and its range of 1 to 3.
            Assert.Contains("Gain  [Slider 2 (1..3)]", s.Run("tree " + Panel));
        }

        [Fact]
        public void VisemesMapToMouthClipsAndMaximizeGivesTheStrongestAll()
        {
            var frame = new float[OVRLipSync.VisemeCount];
            frame[(int)OVRLipSync.Viseme.sil] = 0.4f;
            frame[(int)OVRLipSync.Viseme.aa] = 0.3f;
            frame[(int)OVRLipSync.Viseme.ou] = 0.1f;
            frame[(int)OVRLipSync.Viseme.PP] = 0.1f;
            frame[(int)OVRLipSync.Viseme.SS] = 0.1f;
            // sil gets nothing: the weights sum to 0.6, the non-silent total 0.3+0.1+0.1+0.1, and
            // with maximize all 0.6 goes to the first clip, where aa's 0.3 lands.
            Assert.Equal(new[] { 0.3f, 0.1f, 0.2f, 0f, 0f }, OpenSeeVRMDriver.MouthWeights(frame, false));
            // Compared with a tolerance, since the float sum of those four values need not be
            // exactly 0.6.
            Assert.Equal(new[] { 0.6f, 0f, 0f, 0f, 0f }, OpenSeeVRMDriver.MouthWeights(frame, true), new FloatEq());
        }

        class FloatEq : System.Collections.Generic.IEqualityComparer<float>
        {
            public bool Equals(float a, float b) { return Math.Abs(a - b) < 1e-5f; }
            /// <summary>
            /// A constant hash keeps values that are equal within the tolerance hashing alike.
            /// </summary>
            public int GetHashCode(float f) { return 0; }
        }

        [Fact]
        public void SmoothingSlowsTheMouth()
        {
            using var s = LipSyncOn(0.8f);
            s.Run("set " + Panel + "Smoothing 0.9", "set " + Panel + "LipSync off");
            // Turning lip sync off then on drops A to 0, so the single frame after it measures one
            // smoothed step from rest: with smoothing 0.9 A stays between 0.05 and 0.2, and with 0
            // it passes 0.9.
            s.Run("set " + Panel + "LipSync on");
            s.Frames(1);
            float slow = A(s);
            s.Run("set " + Panel + "Smoothing 0", "set " + Panel + "LipSync off");
            s.Run("set " + Panel + "LipSync on");
            s.Frames(1);
            Assert.InRange(slow, 0.05f, 0.2f);
            Assert.True(A(s) > 0.9f);
        }

        [Fact]
        public void RestoredGainIsClampedSmoothingOutOfRangeFallsBackStrengthIsKept()
        {
            using var s = new SceneFixture();
            File.WriteAllText(Path.Combine(s.DataPath, "settings.ini"), "VisemeGainOverdrive=5\nVisemeSmoothing=1.5\nMouthReduction=1.5\n");
            s.Restart();
            // Gain 5 clamps to the maximum 3, smoothing 1.5 falls back to 0.75, and MouthReduction
            // 1.5 gives visemeFactor 1 - 1.5 = -0.5 without clamping.
            Assert.Equal((3f, 0.75f, -0.5f), (Driver(s).gain, Driver(s).visemeSmoothing, Driver(s).visemeFactor));
            File.WriteAllText(Path.Combine(s.DataPath, "settings.ini"), "VisemeGainOverdrive=0.2\nVisemeSmoothing=-1\n");
            s.Restart();
            // Gain 0.2 clamps up to 1, smoothing -1 also falls back to 0.75, and with no
            // MouthReduction the factor is 1.
            Assert.Equal((1f, 0.75f, 1f), (Driver(s).gain, Driver(s).visemeSmoothing, Driver(s).visemeFactor));
        }
    }
}
