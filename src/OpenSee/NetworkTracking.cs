using System.Net;
using UnityEngine;

namespace OpenSee
{
    /// <summary>
    /// The IP and port fields of network tracking: they set the receiver's listen address and port
    /// and save them as IP and Port, which are applied again at the next start.
    /// </summary>
    public class NetworkTracking : MonoBehaviour
    {
        public OpenSee openSee;

        void Awake()
        {
            if (IPAddress.TryParse(VSFConfig.GetConfig("IP", ""), out _)) openSee.listenAddress = VSFConfig.GetConfig("IP", "");
            if (int.TryParse(VSFConfig.GetConfig("Port", ""), out int port) && port > 0 && port < 65536) openSee.listenPort = port;
        }

        public void SetIP(string ip)
        {
            if (!IPAddress.TryParse(ip, out _)) return;
            VSFConfig.SetConfig("IP", ip);
            openSee.listenAddress = ip;
            openSee.Listen();
        }

        public void SetPort(string text)
        {
            if (!int.TryParse(text, out int port) || port < 1 || port > 65535) return;
            VSFConfig.SetConfig("Port", port);
            openSee.listenPort = port;
            openSee.Listen();
        }
    }
}
