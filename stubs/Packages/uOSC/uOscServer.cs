// Stand-in for the uOSC package's UDP parts: the socket and worker thread, the server component and the client.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Events;

namespace uOSC.DotNet
{
    /// <summary>A dual-stack UDP socket; received datagrams queue up until Receive takes them.</summary>
    public class Udp
    {
        public UdpClient udpClient_;
        public int listenPort = -1;
        readonly ConcurrentQueue<byte[]> messages = new ConcurrentQueue<byte[]>();

        public int messageCount { get { return messages.Count; } }

        public void StartServer(int port)
        {
            Stop();
            try
            {
                var client = new UdpClient(AddressFamily.InterNetworkV6);
                client.Client.DualMode = true;
                client.Client.Bind(new IPEndPoint(IPAddress.IPv6Any, port));
                udpClient_ = client;
                listenPort = port;
                ReceiveLoop(client);
            }
            catch (SocketException e)
            {
                Debug.LogError("uOSC: cannot listen on port " + port + ": " + e.Message);
            }
        }

        async void ReceiveLoop(UdpClient client)
        {
            while (udpClient_ == client)
            {
                try { messages.Enqueue((await client.ReceiveAsync()).Buffer); }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { if (udpClient_ != client) return; }
            }
        }

        public byte[] Receive()
        {
            return messages.TryDequeue(out var data) ? data : new byte[0];
        }

        public void Stop()
        {
            var client = udpClient_;
            udpClient_ = null;
            listenPort = -1;
            client?.Close();
            messages.Clear();
        }
    }

    /// <summary>Calls a function over and over on a background thread until stopped.</summary>
    public class Thread
    {
        System.Threading.Thread thread;
        volatile bool running;

        public void Start(Action loop)
        {
            Stop(1000);
            running = true;
            thread = new System.Threading.Thread(() => { while (running) { loop(); System.Threading.Thread.Sleep(1); } }) { IsBackground = true };
            thread.Start();
        }

        public void Stop(int timeoutMs)
        {
            running = false;
            thread?.Join(timeoutMs);
            thread = null;
        }
    }
}

namespace uOSC
{
    [Serializable]
    public class DataReceiveEvent : UnityEvent<Message> { }

    /// <summary>Listens on port while enabled and hands each received message, bundles unpacked, to onDataReceived in Update.</summary>
    public class uOscServer : MonoBehaviour
    {
        public int port = 3333;
        public DataReceiveEvent onDataReceived = new DataReceiveEvent();

        readonly DotNet.Udp udp = new DotNet.Udp();

        void OnEnable()
        {
            udp.StartServer(port);
        }

        public void OnDisable()
        {
            udp.Stop();
        }

        public void Restart()
        {
            OnDisable();
            OnEnable();
        }

        void Update()
        {
            while (udp.messageCount > 0)
            {
                System.Collections.Generic.List<Message> messages;
                try { messages = Osc.Parse(udp.Receive()); }
                catch (FormatException e) { Debug.LogWarning("uOSC: dropped a broken packet: " + e.Message); continue; }
                foreach (var m in messages) onDataReceived.Invoke(m);
            }
        }
    }

    /// <summary>Sends messages and bundles to address:port over UDP.</summary>
    public class uOscClient : MonoBehaviour
    {
        public string address = "127.0.0.1";
        public int port = 3333;
        UdpClient client;

        public void Send(Bundle bundle) { Send(bundle.ToBytes()); }
        public void Send(string oscAddress, params object[] values) { Send(new Message(oscAddress, values).ToBytes()); }

        void Send(byte[] data)
        {
            // Sends at once on the calling thread and opens the socket on first use. The uOSC
            // client instead queues messages and sends them from a background thread.
            if (client == null) client = new UdpClient();
            try { client.Send(data, data.Length, address, port); }
            catch (Exception e) when (e is SocketException || e is ArgumentException) { Debug.LogWarning("uOSC: cannot send to " + address + ":" + port + ": " + e.Message); }
        }

        void OnDisable()
        {
            client?.Close();
            client = null;
        }
    }
}
