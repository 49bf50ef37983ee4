/*
 * Checks that the hub scene keeps exactly one set of its own virtual MIDI ports in the driver.
 * Ports() reads each port the driver reports through GetPortInfo and formats it as app id and
 * name, while OwnPorts() builds the expected sorted list from the default in and out names under
 * HubScene.AppId. Each test starts the scene, advances frames or clicks, and compares the two
 * sorted lists.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ForieroEngine.MIDIUnified;
using ForieroEngine.MIDIUnified.Plugins;
using LanleVik.Utilities;
using Xunit;

public class MidiVirtualPortCreatorTests
{
    /// <summary>
    /// Tests delete this file first so the ports they count are only the ones they and the scene
    /// create.
    /// </summary>
    static readonly string DriverFile = Path.Combine(Path.GetTempPath(), "bmidilib2-ports.txt");

    // The driver's ports, as "app id/name".
    static string[] Ports() => Enumerable.Range(0, MidiVirtualPortCreator.BMIDI_GetPortCount()).Select(i =>
    {
        var info = new MidiVirtualPortCreator.PORT_INFO();
        MidiVirtualPortCreator.GetPortInfo(HubScene.AppId, i, ref info);
        // The port's direction decides which of the two name fields holds its name.
        return info.appID + "/" + (info.dir == MidiVirtualPortCreator.PORT_DIR.IN ? info.inputPortName : info.outputPortName);
    }).ToArray();

    /// <summary>
    /// Sorted so it can be compared with Ports() sorted the same way, without relying on the
    /// driver's order.
    /// </summary>
    static string[] OwnPorts() => DefaultVirtualPorts.GetVirtualInPorts().Concat(DefaultVirtualPorts.GetVirtualOutPorts()).Select(n => HubScene.AppId + "/" + n).OrderBy(n => n).ToArray();

    [Fact]
    public void StartCreatesTheSixPortsOrRebuildsAFullSet()
    {
        File.Delete(DriverFile);
        using (var first = Hub.Start())
        {
            Assert.Equal(OwnPorts(), Ports().OrderBy(n => n));
            // Each of the three in and three out ports gets a device id, and every id is checked
            // to be positive.
            Assert.Equal(3, first.profiles.VirtualInPortDeviceIDs.Count);
            Assert.Equal(3, first.profiles.VirtualOutPortDeviceIDs.Count);
            Assert.True(first.profiles.VirtualInPortDeviceIDs.Values.Concat(first.profiles.VirtualOutPortDeviceIDs.Values).All(id => id > 0));
        }

        // Disposing the first scene leaves the driver with no ports. The second scene, built
        // without Hub.Start, has made none after one frame and reports creating after 20, and
        // creation ends asynchronously, hence the spin of up to 5000 ms.
        using var second = new HubScene();
        Hub.Frames(1);
        Assert.Empty(Ports());
        Hub.Frames(20);
        Assert.Equal("Creating new port...", second.recreateText.text);
        Assert.True(SpinWait.SpinUntil(() => second.portCreator.isVirtualPortCreated, 5000));
        Assert.Equal(OwnPorts(), Ports().OrderBy(n => n));
    }

    [Fact]
    public void RecreateButtonRebuildsThePortsAndIgnoresClicksWhileOff()
    {
        using var scene = Hub.Start();
        // A click disables the button and removes the ports at once, before any frame runs.
        scene.Do("recreate");
        Assert.False(scene.recreateButton.interactable);
        Assert.Equal("Destorying old port...", scene.recreateText.text);
        Assert.Empty(Ports());

        Hub.Frames(4);
        // This click comes while the button is still off and must not start a second rebuild, so
        // the end state is still one set.
        scene.Do("recreate");
        Hub.Frames(16);
        Assert.Equal("Creating new port...", scene.recreateText.text);
        Assert.True(SpinWait.SpinUntil(() => scene.portCreator.isVirtualPortCreated, 5000));
        // The label and button are only restored some frames after creation has finished.
        Hub.Frames(20);
        Assert.Equal("Recreate virtual Ports", scene.recreateText.text);
        Assert.True(scene.recreateButton.interactable);
        Assert.Equal(OwnPorts(), Ports().OrderBy(n => n));
    }

    [Fact]
    public async Task AnyOfThePortsAreRebuiltAndTheOldIdsPortsAreRemovedToo()
    {
        File.Delete(DriverFile);
        // The app id is switched before each open, so the two ports are registered under two
        // different ids.
        MIDISettings.instance.appId = "com.torvaza.controlRo";
        await MidiINPlugin.OpenVirtualPortAsync("ControlRoom In 1");
        MIDISettings.instance.appId = "com.foriero.midiunified";
        await MidiOUTPlugin.OpenVirtualPortAsync("Other");

        // One ControlRoom port is not the set: both old ids' ports go, and one set is made.
        using var scene = Hub.Start();
        Assert.Equal(OwnPorts(), Ports().OrderBy(n => n));
    }
}
