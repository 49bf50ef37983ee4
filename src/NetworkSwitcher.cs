using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using UnityEngine;

namespace LanleVik.Network
{
/// <summary>
/// The Hub's own address and the port HubInbound_S listens on, and the address and port of the
/// controller it talks to.
/// </summary>
public class NetworkSwitcher : MonoBehaviour
{
    public string localIP;
    public int localPort = 9001;
    public string targetIp = "";
    public int targetPort;

    private void Awake()
    {
        // This machine's IPv4 address, or loopback where it has none.
        localIP = NetworkInterface.GetAllNetworkInterfaces()
            .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
            .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a))?.ToString() ?? "127.0.0.1";
    }
}
}
