// Stand-in for the MIDIUnified plugin: its initialized flag and app id, and the virtual ports that
// its plugins open in the virtual MIDI driver (here the driver stand-in, bmidilib2.c).
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ForieroEngine.MIDIUnified
{
    public static class MIDI
    {
        public static bool initialized;
    }

    public class MIDISettings
    {
        public static MIDISettings instance = new MIDISettings();
        public string appId;
    }
}

namespace ForieroEngine.MIDIUnified.Plugins
{
    public static class MidiINPlugin
    {
        static readonly List<int> opened = new List<int>();
        public static Task<int> OpenVirtualPortAsync(string portName) => VirtualPorts.Open(opened, 1, portName);
        public static void CloseVirtualPorts() => VirtualPorts.Close(opened);
    }

    public static class MidiOUTPlugin
    {
        static readonly List<int> opened = new List<int>();
        public static Task<int> OpenVirtualPortAsync(string portName) => VirtualPorts.Open(opened, 2, portName);
        public static void CloseVirtualPorts() => VirtualPorts.Close(opened);
    }

    static class VirtualPorts
    {
        [DllImport("bmidilib2.dll")]
        static extern int BMIDI_CreatePort(string appID, int dir, string portName);

        // Creates the port in the driver under the app's id; its device id is the driver's serial number.
        internal static Task<int> Open(List<int> opened, int dir, string portName) => Task.Run(() =>
        {
            int id = BMIDI_CreatePort(MIDISettings.instance.appId, dir, portName);
            lock (opened)
                opened.Add(id);
            return id;
        });

        // Lets go of the ports this app opened; they stay in the driver until it removes them.
        internal static void Close(List<int> opened)
        {
            lock (opened)
                opened.Clear();
        }
    }
}
