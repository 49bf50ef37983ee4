/*
 * Tests the OSC auto-ping of the hub scene over loopback UDP. Received drains every datagram
 * waiting on a client and decodes each as an OscMessage. PingArgs builds the eight arguments a hub
 * ping must carry: app version, its local address and port, an empty target address, target port
 * 0, force false, the UnKnown type and the device name. Time is advanced with Hub.Frames, and the
 * device-type test calls the private FindMyDeviceType by reflection after setting the platform and
 * XR headset values.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using LanleVik;
using LanleVik.Utilities;
using UnityEngine;
using UnityEngine.XR;
using Xunit;

public class OscAutoPingTests
{
    static List<OscMessage> Received(UdpClient client)
    {
        var messages = new List<OscMessage>();
        IPEndPoint sender = null;
        // Reads only what is already queued, because UdpClient.Receive blocks when nothing has
        // arrived.
        while (client.Available > 0)
            messages.Add(OscMessage.FromBytes(client.Receive(ref sender)));
        return messages;
    }

    static object[] PingArgs(HubScene scene) => new object[] { Application.version, scene.network.localIP, scene.network.localPort, "", 0, false, (int)LanleVikDeviceType.UnKnown, SystemInfo.deviceName };

    [Fact]
    public void BroadcastsThePingOnceASecond()
    {
        // Binds the VR OSC port on loopback, so the hub's broadcast pings reach this listener.
        using var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, DefaultSettings.defaultVrOscPort));
        using var scene = Hub.Start();
        // Drains the pings sent during startup, so the count below covers only the next 12 frames.
        Received(listener);

        Hub.Frames(12);
        var pings = Received(listener);
        // Exactly 3 pings are expected in these 12 frames, the first on /ControlRoom/1/0 with
        // PingArgs.
        Assert.Equal(3, pings.Count);
        Assert.Equal("/ControlRoom/1/0", pings[0].address);
        Assert.Equal(PingArgs(scene), pings[0].args);
    }

    [Fact]
    public void AnswersEachDevicesPingAtMostOnceEveryTwoSeconds()
    {
        using var scene = Hub.Start();
        using var device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        // A second loopback address, so the hub sees two separate devices rather than one device
        // with two ports.
        using var other = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0));
        object[] raised = null;
        // Keeps the eight arguments of the latest ping event, so each PingFrom can check that the
        // hub passed the fields on unchanged.
        scene.inbound.OnControllerDevicePingEvt += (v, ip, port, targetIp, targetPort, force, type, name) => raised = new object[] { v, ip, port, targetIp, targetPort, force, type, name };

        // Sends a ping carrying the client's own address and port, runs one frame, and returns how
        // many answers reached that client, each checked against PingArgs.
        int PingFrom(UdpClient client)
        {
            var self = (IPEndPoint)client.Client.LocalEndPoint;
            var ping = new OscMessage { address = "/ControlRoom/1/0" };
            ping.Add("2.1.0"); ping.Add(self.Address.ToString()); ping.Add(self.Port); ping.Add("127.0.0.9"); ping.Add(7); ping.Add(true); ping.Add(3); ping.Add("Quest");
            byte[] data = ping.ToBytes();
            client.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, scene.network.localPort));
            Hub.Frames(1);
            Assert.Equal(ping.args, raised);
            var answers = Received(client);
            answers.ForEach(answer => Assert.Equal(PingArgs(scene), answer.args));
            return answers.Count;
        }

        // The first ping from each device gets no answer. After 12 more frames each gets one, and
        // only 4 frames after that the device gets none again.
        Assert.Equal(0, PingFrom(device));
        Assert.Equal(0, PingFrom(other));
        Hub.Frames(12);
        Assert.Equal(1, PingFrom(device));
        Assert.Equal(1, PingFrom(other));
        Hub.Frames(4);
        Assert.Equal(0, PingFrom(device));
    }

    [Fact]
    public void DeviceTypeFollowsThePlatformAndTheHeadset()
    {
        using var scene = new HubScene();
        var find = typeof(OscAutoPing).GetMethod("FindMyDeviceType", BindingFlags.Instance | BindingFlags.NonPublic);
        var type = typeof(OscAutoPing).GetField("MyDeviceType", BindingFlags.Instance | BindingFlags.NonPublic);
        var platform = Application.platform;
        try
        {
            // Each row holds a platform, a headset model or null, and the expected type. On
            // Windows a model other than Vive or Rift expects VRQuest, and Linux falls to UnKnown.
            foreach (var (on, headset, expected) in new[] {
                (RuntimePlatform.OSXPlayer, null, LanleVikDeviceType.Hub),
                (RuntimePlatform.WindowsPlayer, null, LanleVikDeviceType.Hub),
                (RuntimePlatform.WindowsPlayer, "HTC Vive", LanleVikDeviceType.VRVive),
                (RuntimePlatform.WindowsPlayer, "Oculus Rift S", LanleVikDeviceType.VRRift),
                (RuntimePlatform.WindowsPlayer, "Index", LanleVikDeviceType.VRQuest),
                (RuntimePlatform.IPhonePlayer, null, LanleVikDeviceType.MobileIphone),
                (RuntimePlatform.Android, "Quest", LanleVikDeviceType.VRQuest),
                (RuntimePlatform.Android, null, LanleVikDeviceType.MobileAndroid),
                (RuntimePlatform.LinuxPlayer, null, LanleVikDeviceType.UnKnown) })
            {
                Application.platform = on;
                // Null means no headset: XR absent and an empty model.
                XRDevice.isPresent = headset != null;
                XRDevice.model = headset ?? "";
                find.Invoke(scene.autoPing, null);
                Assert.Equal(expected, type.GetValue(scene.autoPing));
            }

            // In the editor the inspector's value stays.
            Application.isEditor = true;
            Application.platform = RuntimePlatform.IPhonePlayer;
            find.Invoke(scene.autoPing, null);
            // UnKnown is the value left by the Linux row, so an unchanged field is exactly what
            // this assertion sees.
            Assert.Equal(LanleVikDeviceType.UnKnown, type.GetValue(scene.autoPing));
        }
        finally
        {
            // Restores the static platform and XR values so later tests see no headset and no
            // editor.
            Application.platform = platform;
            Application.isEditor = XRDevice.isPresent = false;
            XRDevice.model = "";
        }
    }
}
