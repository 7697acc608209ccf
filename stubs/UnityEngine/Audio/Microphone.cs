// Stand-in for the engine's Microphone: one device that records, in real time, from the sound file named by
// the environment variable UNITY_MICROPHONE_FILE (looped), or silence without one.
using System;
using System.IO;

namespace UnityEngine
{
    public static partial class Microphone
    {
        public const string Device = "Stand-in Microphone";
        static AudioClip recording, source;
        static float started;
        static long written;

        public static string[] devices { get { return new[] { Device }; } }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            string file = Environment.GetEnvironmentVariable("UNITY_MICROPHONE_FILE");
            source = !string.IsNullOrEmpty(file) && File.Exists(file) ? AudioClip.Decode(File.ReadAllBytes(file), file) : null;
            recording = new AudioClip("Microphone", lengthSec * frequency, 1, frequency);
            started = Time.unscaledTime;
            written = 0;
            return recording;
        }

        public static void End(string deviceName) { recording = null; }

        /// <summary>The write position in the recording's ring buffer; the samples up to now are recorded first.</summary>
        public static int GetPosition(string deviceName)
        {
            if (recording == null) return 0;
            long now = (long)((Time.unscaledTime - started) * recording.frequency);
            for (; written < now; written++)
            {
                float v = 0f;
                if (source != null && source.isReadyToPlay)
                {
                    long frame = (long)(written / (double)recording.frequency * source.frequency) % source.samples;
                    for (int c = 0; c < source.channels; c++) v += source.data[frame * source.channels + c] / source.channels;
                }
                recording.data[written % recording.samples] = v;
            }
            return (int)(written % recording.samples);
        }
    }
}
