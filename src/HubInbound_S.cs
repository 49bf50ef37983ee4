/*
 * Start opens the OscIn on networkSwitcher.localPort and maps "/ControlRoom/1/" plus the number of
 * OSCMessageAddress.Ping, its first member and so 0, to OnPing. OnPing casts the first eight
 * arguments, in order, to the event's parameters and raises OnControllerDevicePingEvt; a ping with
 * fewer arguments or other types throws. Awake keeps the first instance in Instance and destroys
 * later ones' objects.
 */
using UnityEngine;

namespace LanleVik.Network
{
/// <summary>
/// Listens on the Hub's port and raises OnControllerDevicePingEvt for each ping of a controller
/// device.
/// </summary>
public class HubInbound_S : MonoBehaviour
{
    public delegate void ControllerDevicePing(string versionNumber, string deviceIp, int devicePort, string deviceTargetIp, int deviceTargetPort, bool forceConnect, int deviceType, string deviceName);

    public static HubInbound_S Instance;

    public event ControllerDevicePing OnControllerDevicePingEvt;

    [SerializeField]
    NetworkSwitcher networkSwitcher;
    [SerializeField]
    OscIn oscIn;

    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else if (Instance != this)
            Destroy(this.gameObject);
    }
    private void Start()
    {
        oscIn.Open(networkSwitcher.localPort);
        oscIn.Map("/ControlRoom/" + 1 + "/" + (int)OSCMessageAddress.Ping, OnPing);
    }
    void OnPing(OscMessage message)
    {
        var a = message.args;
        OnControllerDevicePingEvt?.Invoke((string)a[0], (string)a[1], (int)a[2], (string)a[3], (int)a[4], (bool)a[5], (int)a[6], (string)a[7]);
    }
}
}
