// Stand-in for the engine's Profiler: while enabled with the binary log on, it writes each frame's
// measured time to logFile, one line a frame ("frame N: T ms").
using System.Diagnostics;
using System.IO;

namespace UnityEngine.Profiling
{
    public static partial class Profiler
    {
        public static string logFile { get; set; } = "";
        public static bool enableBinaryLog { get; set; }
        public static bool enabled { get; set; }

        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double last;
        static string open;

        /// <summary>Called by the player loop at the end of each frame.</summary>
        internal static void EndFrame()
        {
            double now = clock.Elapsed.TotalMilliseconds, frame = now - last;
            last = now;
            if (!enabled || !enableBinaryLog || string.IsNullOrEmpty(logFile)) { open = null; return; }
            if (open != logFile) { File.WriteAllText(logFile, ""); open = logFile; }
            File.AppendAllText(logFile, "frame " + Time.frameCount + ": " + frame.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture) + " ms\n");
        }
    }
}
