using System;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using System.Globalization;
using UnityEngine;

namespace OpenSee
{
    /// <summary>
    /// Starts the face tracker program with its options, the camera index and the receiver's address
    /// and port, and stops it again. Copies of the program on one camera share one tracker: only the
    /// camera's leader starts it, and its receiver forwards the packets to the others.
    /// </summary>
    public class OpenSeeLauncher : MonoBehaviour
    {
        public OpenSee openSee;
        public string exePath = "";
        public string modelPath = "";
        /// <summary>-1: no camera, the tracker runs elsewhere (network tracking).</summary>
        public int cameraIndex = -1;
        public string extraOptions = "";

        readonly Dictionary<string, string> options = new Dictionary<string, string>();
        IntPtr process = IntPtr.Zero;
        bool following;
        int registeredCamera = -2;

        /// <summary>A follower's tracker is the leader's; once this copy leads, only its own process counts.</summary>
        public bool trackerAlive { get { return (following && !InstanceManager.IsLeader()) || (process != IntPtr.Zero && OpenSeeProcessInterface.Alive(process)); } }

        public void SetOption(string name, string value) { options[name] = value; }

        public void UnsetOption(string name) { options.Remove(name); }

        string Arguments()
        {
            string address = openSee.listenAddress == "0.0.0.0" ? "127.0.0.1" : openSee.listenAddress;
            var args = "-c " + cameraIndex + " --ip " + address + " --port " + openSee.listenPort;
            foreach (var option in options) args += " " + option.Key + " " + option.Value;
            if (modelPath != "") args += " --model-dir \"" + modelPath.Replace('\\', '/') + "\"";
            return (args + " " + extraOptions).Trim();
        }

        public bool StartTracker()
        {
            StopTracker();
            // The camera is registered with the InstanceManager only when it changes.
            if (cameraIndex != registeredCamera)
            {
                if (cameraIndex < 0) InstanceManager.SetNetworkTracking();
                else InstanceManager.SetCamera(cameraIndex);
                registeredCamera = cameraIndex;
            }
            if (cameraIndex < 0) return false;
            if (!InstanceManager.IsLeader())
            {
                Debug.Log("Camera " + cameraIndex + " is tracked by another copy, which forwards its data to port " + openSee.listenPort);
                following = true;
                return true;
            }
            string args = Arguments();
            Debug.Log("Starting face tracker: " + exePath + " " + args);
            return OpenSeeProcessInterface.Start(exePath, "\"" + exePath + "\" " + args, null, false, null, null, out process, out _, out _);
        }

        public void StopTracker()
        {
            following = false;
            if (process == IntPtr.Zero) return;
            OpenSeeProcessInterface.Terminate(process);
            OpenSeeProcessInterface.CloseHandle(process);
            process = IntPtr.Zero;
        }

        /// <summary>
        /// Runs the tracker's benchmark and returns the frame rates it measured, indexed by 3 - model
        /// (models 3 down to -3); a model it did not report gets 0.
        /// </summary>
        public float[] Benchmark(int threads)
        {
            var result = new float[7];
            var info = OpenSeeProcessInterface.Info(exePath, "\"" + exePath + "\" --benchmark 1 --max-threads " + threads, null);
            info.RedirectStandardOutput = true;
            using (var p = Process.Start(info))
            {
                string line;
                while ((line = p.StandardOutput.ReadLine()) != null)
                {
                    // "model M fps F"
                    var words = line.Split(' ');
                    if (words.Length == 4 && words[0] == "model" && int.TryParse(words[1], out int model) && model <= 3 && model >= -3)
                        float.TryParse(words[3], NumberStyles.Float, CultureInfo.InvariantCulture, out result[3 - model]);
                }
                p.WaitForExit();
            }
            return result;
        }

        void OnApplicationQuit() { StopTracker(); }
        void OnDestroy() { StopTracker(); }
    }
}
