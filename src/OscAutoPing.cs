/*
 * Announces this device over OSC. Every 1/sendRate seconds it sends a ping to the broadcast
 * address on the default VR port, and it answers pings from other devices with one sent straight
 * to the sender. The ping carries the same fields, in the same order, that OnReceivingDevicePing
 * receives. A reply reuses the single OscOut: it points it at the sender, pings, then points it
 * back at the broadcast address, at most once per pingBackDelayTime for each sender IP. The device
 * type sent is worked out from the platform and XR hardware at start.
 */
using LanleVik.Network;
using System.Collections.Generic;
using UnityEngine;

namespace LanleVik.Utilities
{
public class OscAutoPing : MonoBehaviour
{
    [UnityEngine.SerializeField]
    protected NetworkSwitcher networkSwitcher;

    [SerializeField]
    private LanleVikDeviceType MyDeviceType;

    [UnityEngine.SerializeField]
    protected OscOut oscOut;
    [UnityEngine.SerializeField]
    float sendRate = 1;
    [UnityEngine.SerializeField]
    private float elapsedTime;
    [UnityEngine.SerializeField]
    private float timeThreshold;

    protected OscMessage PingMessage = new OscMessage();
    protected string deviceName;

    [SerializeField] string broadCastIP = "255.255.255.255";
    const float pingBackDelayTime = 2.0f;

    /// <summary>
    /// For each sender IP, the time of the last reply, or the time of its first ping if no reply
    /// has been sent yet.
    /// </summary>
    Dictionary<string, float> PingBackDelayTracker = new Dictionary<string, float>(); 
    private void Awake()
    {
        timeThreshold = 1f / sendRate;
        DontDestroyOnLoad(gameObject);
        deviceName = SystemInfo.deviceName;
    }
    private void Start()
    {
        oscOut.Open(DefaultSettings.defaultVrOscPort, broadCastIP);
        // The address is /ControlRoom/1/ followed by the number of the Ping message address.
        PingMessage.address = "/ControlRoom/" + 1 + "/" + (int)OSCMessageAddress.Ping;
        FindMyDeviceType();
    }
    private void OnEnable()
    {
        // Requires HubInbound_S.Instance to exist whenever this component is enabled.
        HubInbound_S.Instance.OnControllerDevicePingEvt += OnReceivingDevicePing;
    }
    private void OnDisable()
    {
        HubInbound_S.Instance.OnControllerDevicePingEvt -= OnReceivingDevicePing;
    }
    void OnReceivingDevicePing(string versionNumber, string deviceIp, int devicePort, string deviceTargetIp, int deviceTargetPort, bool forceConnect, int deviceType, string deviceName)
    {
        // A new sender is recorded with the current time, so its first ping gets no reply.
        // Example: a first ping at 10 s, then one at 11 s, gives 1 ≤ 2 and no reply; one at 12.5 s
        // gives 2.5 > 2, a reply is sent, and 12.5 is stored.
        if (!PingBackDelayTracker.ContainsKey(deviceIp))
        {
            PingBackDelayTracker.Add(deviceIp, Time.time);
        }
        if (Time.time - PingBackDelayTracker[deviceIp] > pingBackDelayTime)
        {
            oscOut.Open(devicePort, deviceIp);
            Ping();
            // Restoring the broadcast target keeps the next timed ping going to every device.
            oscOut.Open(DefaultSettings.defaultVrOscPort, broadCastIP);
            PingBackDelayTracker[deviceIp] = Time.time;
        }
    }

    private void Update()
    {
        BroadcastPingEveryXSecond();
    }
    void BroadcastPingEveryXSecond()
    {
        elapsedTime += Time.deltaTime;

        if (elapsedTime >= timeThreshold)
        {
            // Resetting to zero rather than subtracting the threshold drops any leftover time, so
            // the interval can stretch but never shorten.
            elapsedTime = 0;
            Ping();
        }
    }

    private void Ping()
    {
        PingMessage.Clear();
        PingMessage.Add(Application.version);
        PingMessage.Add(networkSwitcher.localIP);
        PingMessage.Add(networkSwitcher.localPort);
        PingMessage.Add(networkSwitcher.targetIp);
        PingMessage.Add(networkSwitcher.targetPort);
        // Outgoing pings never ask for a forced connection.
        PingMessage.Add(false);
        PingMessage.Add((int)MyDeviceType);
        PingMessage.Add(deviceName);

        oscOut.Send(PingMessage);
    }
    void FindMyDeviceType()
    {

        // In the editor the type set in the Inspector is kept.
        if (Application.isEditor)
        {
            return;
        }

        switch (Application.platform)
        {
            case RuntimePlatform.OSXPlayer:
                {
                    MyDeviceType = LanleVikDeviceType.Hub;
                    break;
                }
            case RuntimePlatform.WindowsPlayer:
                {
                    if (!UnityEngine.XR.XRDevice.isPresent)
                    {
                        MyDeviceType = LanleVikDeviceType.Hub;
                    }
                    else
                    {
                        if (UnityEngine.XR.XRDevice.model.Contains("Vive"))
                        {
                            MyDeviceType = LanleVikDeviceType.VRVive;
                        }
                        else if (UnityEngine.XR.XRDevice.model.Contains("Rift"))
                        {
                            MyDeviceType = LanleVikDeviceType.VRRift;
                        }
                        else
                        {
                            // Any other headset model on Windows is reported as a Quest.
                            MyDeviceType = LanleVikDeviceType.VRQuest;
                        }
                    }

                    break;
                }
            case RuntimePlatform.IPhonePlayer:
                {
                    MyDeviceType = LanleVikDeviceType.MobileIphone;
                    break;
                }
            case RuntimePlatform.Android:
                {
                    if (UnityEngine.XR.XRDevice.isPresent)
                    {
                        MyDeviceType = LanleVikDeviceType.VRQuest;
                    }
                    else
                    {
                        MyDeviceType = LanleVikDeviceType.MobileAndroid;
                    }
                    break;
                }
            default:
                {
                    MyDeviceType = LanleVikDeviceType.UnKnown;
                    break;
                }
        }


    }
}
}
