using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace OpenSee
{
    /// <summary>
    /// Receives the face tracker's UDP packets on a worker thread and keeps the newest data per face.
    /// Packet layout (one face per datagram, little-endian, 88 + 8 * n bytes):
    ///   0 int32      face id (0..15)
    ///   4 float64    time, the tracker's clock in seconds
    ///  12 float32 x2 camera resolution: width, height
    ///  20 float32    fit error (0 is a perfect fit)
    ///  24 float32 x4 head rotation quaternion x, y, z, w (x turns down, y turns right)
    ///  40 float32 x3 head translation x, y, z
    ///  52 float32 x2 eye openness left, right (0 closed, 1 open)
    ///  60 float32 x2 gaze x (right), y (up), -1..1
    ///  68 float32 x2 mouth open (0..1), mouth wide (-1..1)
    ///  76 float32 x2 brow height left, right (-1 down, 1 up)
    ///  84 int32      n, the number of 2D landmarks (66..1024)
    ///  88 float32 x2n landmarks x, y in camera pixels
    /// Any other length or count is dropped.
    /// </summary>
    public class OpenSee : MonoBehaviour
    {
        public const int MaxFaces = 16;
        public string listenAddress = "127.0.0.1";
        public int listenPort = 11573;
        public OpenSeeData[] trackingData = null;
        public int receivedPackets;
        public int droppedPackets;

        UdpClient client;
        Thread thread;
        volatile bool stopping;

        public class OpenSeeData
        {
            public int id;
            public double time;
            public Vector2 cameraResolution;
            public float fitError;
            public Quaternion rotation;
            public Vector3 translation;
            public float leftEyeOpen, rightEyeOpen;
            public Vector2 gaze;
            public float mouthOpen, mouthWide;
            public float eyebrowLeft, eyebrowRight;
            public Vector2[] points;

            /// <summary>Reads one packet; null when it does not follow the layout.</summary>
            public static OpenSeeData Parse(byte[] b)
            {
                if (b.Length < 88) return null;
                int n = BitConverter.ToInt32(b, 84);
                int id = BitConverter.ToInt32(b, 0);
                if (n < 66 || n > 1024 || b.Length != 88 + 8 * n || id < 0 || id >= MaxFaces) return null;
                int o = 12;
                Func<float> f = () => { o += 4; return BitConverter.ToSingle(b, o - 4); };
                var d = new OpenSeeData { id = id, time = BitConverter.ToDouble(b, 4) };
                d.cameraResolution = new Vector2(f(), f());
                d.fitError = f();
                d.rotation = new Quaternion(f(), f(), f(), f());
                d.translation = new Vector3(f(), f(), f());
                d.leftEyeOpen = f(); d.rightEyeOpen = f();
                d.gaze = new Vector2(f(), f());
                d.mouthOpen = f(); d.mouthWide = f();
                d.eyebrowLeft = f(); d.eyebrowRight = f();
                o = 88;
                d.points = new Vector2[n];
                for (int i = 0; i < n; i++) d.points[i] = new Vector2(f(), f());
                float norm = Mathf.Sqrt(Quaternion.Dot(d.rotation, d.rotation));
                if (!(norm > 0.5f && norm < 2f)) return null;
                d.rotation = Quaternion.Normalize(d.rotation);
                return d;
            }
        }

        public OpenSeeData GetOpenSeeData(int faceId)
        {
            var data = trackingData;
            return data != null && faceId >= 0 && faceId < data.Length ? data[faceId] : null;
        }

        void Start() { Listen(); }

        /// <summary>
        /// (Re)binds to listenAddress and listenPort. A port that another copy of the program holds is
        /// replaced by a free one, written back to listenPort and registered with the InstanceManager,
        /// so that the copy leading this camera forwards its packets here.
        /// </summary>
        public void Listen()
        {
            Stop();
            try
            {
                var address = IPAddress.Parse(listenAddress);
                try { client = new UdpClient(new IPEndPoint(address, listenPort)); }
                catch (SocketException e)
                {
                    client = new UdpClient(new IPEndPoint(address, 0));
                    Debug.Log("Port " + listenPort + " is taken (" + e.Message + "), listening on " + ((IPEndPoint)client.Client.LocalEndPoint).Port);
                }
                listenPort = ((IPEndPoint)client.Client.LocalEndPoint).Port;
            }
            catch (Exception e)
            {
                Debug.LogError("Tracking receiver could not listen on " + listenAddress + ":" + listenPort + ": " + e.Message);
                return;
            }
            InstanceManager.SetPort(listenPort);
            stopping = false;
            thread = new Thread(Receive) { IsBackground = true, Name = "OpenSee receiver" };
            thread.Start();
        }

        void Receive()
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            while (!stopping)
            {
                byte[] packet;
                try { packet = client.Receive(ref from); }
                catch (SocketException) { continue; }
                catch (ObjectDisposedException) { break; }
                var followers = InstanceManager.GetPorts();
                if (followers != null)
                    foreach (var follower in followers)
                        try { client.Client.SendTo(packet, follower); } catch (SocketException) { }
                var d = OpenSeeData.Parse(packet);
                if (d == null) { droppedPackets++; continue; }
                var data = trackingData;
                if (data == null || data.Length <= d.id)
                {
                    var grown = new OpenSeeData[d.id + 1];
                    if (data != null) Array.Copy(data, grown, data.Length);
                    data = grown;
                }
                else data = (OpenSeeData[])data.Clone();
                data[d.id] = d;
                trackingData = data;
                receivedPackets++;
            }
        }

        void Stop()
        {
            stopping = true;
            client?.Close();
            client = null;
            thread?.Join(1000);
            thread = null;
        }

        void OnDestroy() { Stop(); }
        void OnApplicationQuit() { Stop(); }
    }
}
