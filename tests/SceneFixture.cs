using System;
using System.IO;
using Start;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The scene that the start builds, with its own persistent data folder and a captured console.
    /// </summary>
    public sealed class SceneFixture : IDisposable
    {
        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "avatar-tests-" + Guid.NewGuid().ToString("N"));
        public StringWriter Output = new StringWriter();

        public SceneFixture(bool build = true)
        {
            Directory.CreateDirectory(DataPath);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
            if (build) Restart();
        }

        /// <summary>A start after the tutorial, with these lines in settings.ini.</summary>
        public SceneFixture(string settings) : this(false)
        {
            File.WriteAllText(Path.Combine(DataPath, "settings.ini"), "TutorialDone=1\n" + settings);
            Restart();
        }

        /// <summary>A new start of the program on the same data folder.</summary>
        public void Restart()
        {
            ForgetSettings();
            PlayerLoop.Reset();
            // The engine clock starts again at 0, as in a new process; so does the instance manager's last leader check.
            typeof(InstanceManager).GetField("lastUpdate", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, 0f);
            AvatarSelect.selectedAvatar = null;
            VRoidAvatarSelect.selectedAvatar = null;
            Output = new StringWriter();
            PlayerConsole.Out = Output;
            SceneBuilder.Build();
            Frames(2);
        }

        /// <summary>Drops the settings store's copy in memory, so that settings.ini is read afresh as by a new process.</summary>
        public void ForgetSettings()
        {
            typeof(VSFConfig).GetField("values", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        }

        /// <summary>Opens the settings window, and the tab given.</summary>
        public void OpenSettings(string tab = null)
        {
            Find("Canvas/Settings").SetActive(true);
            Frames(1);
            if (tab != null) Run("click Canvas/Settings/Tabs/" + tab);
        }

        public void Frames(int n)
        {
            for (int i = 0; i < n; i++) PlayerLoop.Frame();
        }

        /// <summary>Runs console lines as a user types them, then one frame.</summary>
        public string Run(params string[] lines)
        {
            int start = Output.ToString().Length;
            foreach (var line in lines) PlayerConsole.Execute(line);
            Frames(1);
            return Output.ToString().Substring(start);
        }

        static double clock = 1;

        /// <summary>Sends one tracking packet to the scene's receiver, waits until it is taken in, then runs frames.</summary>
        public void Track(float pitch = 0, float yaw = 0, float left = 0.95f, float right = 0.95f, float gazeX = 0, float mouth = 0, int frames = 2)
        {
            var receiver = Get<OpenSee.OpenSee>("OpenSee");
            clock += 1.0 / 30;
            var packet = FaceTracker.Program.Packet(0, clock, 640, 480, pitch, yaw, left, right, gazeX, 0, mouth, 0, 0);
            using var udp = new System.Net.Sockets.UdpClient();
            udp.Send(packet, packet.Length, "127.0.0.1", receiver.listenPort);
            for (int i = 0; i < 200 && receiver.GetOpenSeeData(0)?.time != clock; i++) System.Threading.Thread.Sleep(5);
            Frames(frames);
        }

        public GameObject Find(string path) { return PlayerConsole.Find(path); }
        public T Get<T>(string path) { return Find(path).GetComponent<T>(); }
        public string Settings { get { var p = Path.Combine(DataPath, "settings.ini"); return File.Exists(p) ? File.ReadAllText(p) : ""; } }

        public void Dispose()
        {
            PlayerLoop.Reset();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
