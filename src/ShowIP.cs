/*
 * Appends the machine's IPv4 addresses to a label at start, joined with ", ", or "?" when none are
 * found.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;

public class ShowIP: MonoBehaviour
{
    public Text text;
    private void Start()
    {
        text.text += " " + GetLocalIpAddressAsString();
    }

    public static string GetLocalIpAddressAsString()
    {
        var host = Dns.GetHostEntry(Dns.GetHostName());
        // Only InterNetwork (IPv4) entries are kept, so IPv6 addresses are dropped.
        var ips = string.Join(", ", host.AddressList
            .Where(ip => ip.AddressFamily == AddressFamily.InterNetwork)
            .Select(ip => ip.ToString())
            .Where(s => !string.IsNullOrEmpty(s)));
        return ips != "" ? ips : "?";
    }
}
