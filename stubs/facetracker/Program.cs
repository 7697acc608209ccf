// Stand-in for the external face-tracker program: sends a synthetic face to --ip/--port at --fps, in the
// packet layout documented in src/OpenSee/OpenSee.cs; with --benchmark 1 it prints per-model frame rates instead.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace FaceTracker
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string ip = "127.0.0.1";
            int port = 11573, fps = 30, width = 640, height = 480, threads = 1;
            bool benchmark = false;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--ip": ip = args[++i]; break;
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--fps": case "-F": fps = Math.Max(1, int.Parse(args[++i])); break;
                    case "--benchmark": benchmark = args[++i] != "0"; break;
                    case "--max-threads": threads = Math.Max(1, int.Parse(args[++i])); break;
                    case "-W": width = int.Parse(args[++i]); break;
                    case "-H": height = int.Parse(args[++i]); break;
                }
            }
            if (benchmark) return Benchmark(threads);
            Console.WriteLine("Face tracker options: " + string.Join(" ", args));
            Console.WriteLine("Sending a synthetic face to " + ip + ":" + port + " at " + fps + " fps");
            using var udp = new UdpClient();
            var clock = Stopwatch.StartNew();
            for (long frame = 0; ; frame++)
            {
                double t = clock.Elapsed.TotalSeconds;
                var p = Synthetic(t, width, height);
                udp.Send(p, p.Length, ip, port);
                int wait = (int)((frame + 1) * 1000 / fps - clock.ElapsedMilliseconds);
                if (wait > 0) Thread.Sleep(wait);
            }
        }

        /// <summary>
        /// Measures for models 3 down to -3 how many frames a second it gets through, a frame being
        /// synthetic work that grows with the model (model -1 is the lightest, 30 points).
        /// </summary>
        static int Benchmark(int threads)
        {
            foreach (int model in new[] { 3, 2, 1, 0, -1, -2, -3 })
            {
                int work = 20000 * (model >= 0 ? model + 4 : -model * 2), frames = 0;
                var clock = Stopwatch.StartNew();
                double sink = 0;
                while (clock.ElapsedMilliseconds < 200)
                {
                    System.Threading.Tasks.Parallel.For(0, threads, t => { double s = 0; for (int k = 0; k < work / threads; k++) s += Math.Sqrt(k + t); sink += s; });
                    frames++;
                }
                Console.WriteLine(FormattableString.Invariant($"model {model} fps {frames / clock.Elapsed.TotalSeconds:0.##}"));
            }
            return 0;
        }

        /// <summary>A face that turns its head slowly, blinks every 3 s and opens its mouth every 5 s.</summary>
        public static byte[] Synthetic(double t, int width, int height)
        {
            float yaw = 25f * (float)Math.Sin(t * 2 * Math.PI / 8), pitch = 8f * (float)Math.Sin(t * 2 * Math.PI / 11);
            float eye = t % 3 < 0.2 ? 0.05f : 0.95f;
            float mouth = t % 5 < 1 ? 0.8f * (float)Math.Sin((t % 5) * Math.PI) : 0f;
            var gaze = (x: 0.5f * (float)Math.Sin(t * 2 * Math.PI / 4), y: 0.3f * (float)Math.Cos(t * 2 * Math.PI / 6));
            return Packet(0, t, width, height, pitch, yaw, eye, eye, gaze.x, gaze.y, mouth, 0.2f, 0f);
        }

        /// <summary>One packet: head turned by pitch (down) and yaw (right) degrees, 68 landmarks on an ellipse.</summary>
        public static byte[] Packet(int face, double time, int width, int height, float pitch, float yaw,
            float leftEye, float rightEye, float gazeX, float gazeY, float mouthOpen, float mouthWide, float brows, int points = 68)
        {
            var m = new MemoryStream();
            var w = new BinaryWriter(m);
            w.Write(face); w.Write(time); w.Write((float)width); w.Write((float)height); w.Write(0.01f);
            // Rotation about Y (yaw) then X (pitch), as the engine composes Euler angles.
            double hy = yaw * Math.PI / 360, hp = pitch * Math.PI / 360;
            float cy = (float)Math.Cos(hy), sy = (float)Math.Sin(hy), cp = (float)Math.Cos(hp), sp = (float)Math.Sin(hp);
            w.Write(cy * sp); w.Write(sy * cp); w.Write(-sy * sp); w.Write(cy * cp);
            w.Write(yaw / 100f); w.Write(-pitch / 100f); w.Write(0f);
            foreach (var v in new[] { leftEye, rightEye, gazeX, gazeY, mouthOpen, mouthWide, brows, brows }) w.Write(v);
            w.Write(points);
            for (int i = 0; i < points; i++)
            {
                double a = i * 2 * Math.PI / points;
                w.Write((float)(width / 2 + yaw * 4 + 100 * Math.Cos(a)));
                w.Write((float)(height / 2 + pitch * 4 + 130 * Math.Sin(a)));
            }
            return m.ToArray();
        }
    }
}
