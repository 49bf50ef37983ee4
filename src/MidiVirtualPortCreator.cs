/*
 * Creates the app's virtual MIDI ports once MIDI Unified has initialized, and reports their device
 * IDs to HubDawProfileManager. On macOS the ports are opened directly. Elsewhere the native
 * bmidilib2 library is queried first; if any ControlRoom port exists, all ports are closed,
 * removed under several app IDs and reopened after a delay. Opening runs on the thread pool: every
 * port is started at once, then each result is awaited in turn and counted, and
 * isVirtualPortCreated turns true only when the count reaches virtualPortNeeded. A UI button runs
 * the same close, remove and recreate sequence.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using System.Text;
using ForieroEngine.MIDIUnified;
using ForieroEngine.MIDIUnified.Plugins;
using UnityEngine.UI;
using System.Threading.Tasks;


namespace LanleVik.Utilities
{
public class MidiVirtualPortCreator : MonoBehaviour
{
    /// <summary>
    /// Must equal the total number of in and out ports in DefaultVirtualPorts; the completion flag
    /// compares against it.
    /// </summary>
    private int virtualPortNeeded = 6;
    /// <summary>
    /// Tasks of the current opening round; they are cleared at its start and all filled in before
    /// any is awaited.
    /// </summary>
    List<Task<(string, int)>> FiredAsyncTaskIn = new List<Task<(string, int)>>();
    List<Task<(string, int)>> FiredAsyncTaskOut = new List<Task<(string, int)>>();

    /// <summary>
    /// Written into the struct's version field before each native call.
    /// </summary>
    public const uint VERSION = 1 << 25;

    /// <summary>
    /// Name and ID lengths without the terminating zero; the marshalled arrays add one byte for it.
    /// </summary>
    public const int MAXLEN_PORTNAME = 80;

    public const int MAXLEN_APPID = 26;

    public const int MAXLEN_PORTID = 32;

    public static MidiVirtualPortCreator Instance;

    [SerializeField] Button recreatVirtualPortButton;
    [SerializeField] Text recreatVirtualPortButtonText;

    /// <summary>
    /// Reset to false whenever a round starts, and true only after every needed port has opened.
    /// </summary>
    public bool isVirtualPortCreated = false;

    [SerializeField]
    int virtualPortCreatedCount = 0;

    #region WIN32

    /// <summary>
    /// INOUT is IN and OUT combined (1 | 2 = 3).
    /// </summary>
    public enum PORT_DIR : uint
    {
        IN = 0x00000001,
        OUT = 0x00000002,
        INOUT = 0x00000003
    }

    public enum RESULT : uint
    {
        /// <summary>
        /// The values count up from zero, so each member's number is its position in this list.
        /// </summary>
        SUCCESS = 0,
        ERROR_INVALID_PARAM,
        ERROR_EXISTS,
        ERROR_PORT_DOES_NOT_EXIST,
        ERROR_STILL_CONNECTED,
        ERROR_INVALID_HANDLE,
        NOT_OPEN_FOR_OUTPUT,
        NOT_OPEN_FOR_INPUT,
        ERROR_NO_SYSTEM_RESOURCES,
        UNKNOWN_ERROR_IO,
        NO_MORE_DATA,
        ERROR_ALREADY_CONNECTED,
        ERROR_NOT_CONNECTED,
        ERROR_CONNECT_BUS,
        ERROR_INSTALL_BUS,
        ERROR_REMOVE_BUS,
        ERROR_BUFFER_TOO_SMALL,
        ERROR_BETA_PERIOD_EXPIRED,
        ERROR_DRIVER_VERSION_MISMATCH
    }
    /// <summary>
    /// Matches the native port info layout, with each ByValArray marshalled as a fixed-size inline
    /// byte array.
    /// </summary>
    struct PORT_INFO_INTERNAL
    {
        public uint version;
        public PORT_DIR dir;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (MAXLEN_APPID + 1))]
        public byte[] appID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (MAXLEN_PORTNAME + 1))]
        public byte[] inputPortName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (MAXLEN_PORTNAME + 1))]
        public byte[] outputPortName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (MAXLEN_PORTID + 1))]
        public byte[] portID;
        public int logicalPortNumber;
        public int serialNumber;
    }

    /// <summary>
    /// The struct is passed by reference, so the native call fills it in place.
    /// </summary>
    [DllImport(BMIDILIB_FILENAME, EntryPoint = "BMIDI_GetPortInfo")]
    static extern RESULT GetPortInfo_Internal(string appID, int index, [In, Out] ref PORT_INFO_INTERNAL info);

    #endregion WIN32

    [DllImport(BMIDILIB_FILENAME, EntryPoint = "BMIDI_GetPortCount")]
    public static extern int BMIDI_GetPortCount();

    [DllImport(BMIDILIB_FILENAME, EntryPoint = "BMIDI_RemovePort")]
    public static extern RESULT BMIDI_RemovePort(string appID, int index);

    const string BMIDILIB_FILENAME = "bmidilib2.dll";

    const string BMIDISTATIC_FILENAME = "bmidistatic2.dll";

    /// <summary>
    /// Reads UTF-8 bytes up to the first zero, so { 65, 66, 0, 67 } gives "AB"; with no zero byte
    /// the whole array is read.
    /// </summary>
    static string getString(byte[] utf8bytes)
    {
        int len = utf8bytes.Length;
        for (int i = 0; i < utf8bytes.Length; i++)
        {
            if (utf8bytes[i] == 0)
            {
                len = i;
                break;
            }
        }
        return Encoding.UTF8.GetString(utf8bytes, 0, len);
    }

    public struct PORT_INFO
    {
        public int version;
        public PORT_DIR dir;
        public string appID;
        public string inputPortName;
        public string outputPortName;
        public string portID;
        public int logicalPortNumber;
        public int serialNumber;
    }

    /// <summary>
    /// Copies into info only on SUCCESS; on any other result info keeps what the caller passed in,
    /// which for a new PORT_INFO leaves dir at 0.
    /// </summary>
    public static RESULT GetPortInfo(string appID, int index, ref PORT_INFO info)
    {
        PORT_INFO_INTERNAL internalinfo = default;
        internalinfo.version = VERSION;
        RESULT result = GetPortInfo_Internal(appID, index, ref internalinfo);
        if (result == RESULT.SUCCESS)
        {
            info.dir = internalinfo.dir;
            info.appID = getString(internalinfo.appID);
            info.inputPortName = getString(internalinfo.inputPortName);
            info.outputPortName = getString(internalinfo.outputPortName);
            info.portID = getString(internalinfo.portID);
            info.logicalPortNumber = internalinfo.logicalPortNumber;
            info.serialNumber = internalinfo.serialNumber;
        }
        return result;
    }

    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else if (Instance != this)
            Destroy(this.gameObject);

        DontDestroyOnLoad(this.gameObject);
    }

    IEnumerator Start()
    {
        // No port calls are made until MIDI Unified reports that it is ready.
        yield return new WaitWhile(()=> MIDI.initialized == false);
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
        {
            // macOS skips the native query, and the recreate button is hidden there.
            CreateVirtualPortAsync();
            recreatVirtualPortButton.gameObject.SetActive(false);
            yield break;
        }
        // When any of the ports already exist, they are torn down and rebuilt rather than reused.
        if (CheckIfPortAlreadyExist())
        {
            CloseVirtualPorts();
            RemoveBMIDIPort();
            // The coroutine waits five seconds after the removal above before it opens new ports.
            StartCoroutine(DelayRecreateVirtualPorts());
        }
        else
        {
            CreateVirtualPortAsync();
        }
    }
    bool CheckIfPortAlreadyExist()
    {
        int numberOfValidPort = 0;
        int numberOfPortDetected = BMIDI_GetPortCount();
        // Ports are indexed from 0 up to the count reported by the native library.
        for (int port = 0; port < numberOfPortDetected; port++)
        {
            PORT_INFO info = new PORT_INFO();

            GetPortInfo(MIDISettings.instance.appId, port, ref info);

            // A failed GetPortInfo leaves dir at 0, which matches neither IN nor OUT, so that port
            // is not counted; INOUT ports are not counted either.
            if (info.dir == PORT_DIR.IN)
            {

                if (info.inputPortName.Contains("ControlRoom"))
                {
                    numberOfValidPort++;
                }
            }
            else if (info.dir == PORT_DIR.OUT)
            {
                if (info.outputPortName.Contains("ControlRoom"))
                {
                    numberOfValidPort++;
                }
            }
        }

        Debug.Log(numberOfPortDetected + " total virtual ports detected and " + numberOfValidPort + "valid ControlRoom port detected");
        // Any ControlRoom port counts, so that a partial set or an extra port is torn down too and
        // no new port is created beside it.
        if (numberOfValidPort > 0)
        {
            return true;
        }
        return false;
    }

    public void RecreateVirtualPorts()
    {
        // Stays disabled until DelayRecreateVirtualPorts finishes, so a second press cannot start
        // an overlapping round.
        recreatVirtualPortButton.interactable = false;
        recreatVirtualPortButtonText.text = "Destorying old port...";
        CloseVirtualPorts();
        RemoveBMIDIPort();
        StartCoroutine(DelayRecreateVirtualPorts());
    }
    void RemoveBMIDIPort()
    {
        //remove all ports by app
        BMIDI_RemovePort(MIDISettings.instance.appId, -1);

        //old app id
        BMIDI_RemovePort("com.torvaza.controlRo", -1);

        //old default app id
        BMIDI_RemovePort("com.foriero.midiunified", -1);
    }
    IEnumerator DelayRecreateVirtualPorts()
    {
        isVirtualPortCreated = false;

        // About ten seconds pass from removal until the button can be used again: five before
        // creating and five after.
        yield return new WaitForSeconds(5);

        recreatVirtualPortButtonText.text = "Creating new port...";
        CreateVirtualPortAsync();

        yield return new WaitForSeconds(5);
        recreatVirtualPortButton.interactable = true;
        recreatVirtualPortButtonText.text = "Recreate virtual Ports";
    }
    void CloseVirtualPorts()
    {
        MidiINPlugin.CloseVirtualPorts();
        MidiOUTPlugin.CloseVirtualPorts();
    }
    public void CreateVirtualPortAsync()
    {
        // Resetting the count here makes each round start from zero, so opens from an earlier
        // round never add to this one.
        isVirtualPortCreated = false;
        virtualPortCreatedCount = 0;

        // Runs on the thread pool, so OpenAllVirtualPortsAsync and its continuations may run off
        // Unity's main thread.
        Task.Run(() => OpenAllVirtualPortsAsync());
    }
    async Task OpenAllVirtualPortsAsync()
    {
        FiredAsyncTaskIn.Clear();
        FiredAsyncTaskOut.Clear();

        // Every open is started before any is awaited, so the opens run at the same time.
        foreach (var portName in DefaultVirtualPorts.GetVirtualInPorts())
        {
            var task = MakeVirtualPortAsync(portName, VirtualInOut.VirtualIn);
            FiredAsyncTaskIn.Add(task);
        }
        foreach (var portName in DefaultVirtualPorts.GetVirtualOutPorts())
        {
            var task = MakeVirtualPortAsync(portName, VirtualInOut.VirtualOut);
            FiredAsyncTaskOut.Add(task);
        }
        // Results are then handled in order, in ports first; a slow port delays the handling of
        // later results but not their opening.
        foreach (var task in FiredAsyncTaskIn)
        {
            await HandleAsyncResult(task, VirtualInOut.VirtualIn);
        }
        foreach (var task in FiredAsyncTaskOut)
        {
            await HandleAsyncResult(task, VirtualInOut.VirtualOut);
        }
    }
    async Task HandleAsyncResult(Task<(string, int)> task, VirtualInOut inOrOut)
    {
        // Waits for the open to end without throwing, so that every failed open is caught here.
        await Task.WhenAny(task);
        // A failed or cancelled open is not counted, so a single failure leaves the count below
        // virtualPortNeeded and the flag false.
        if (task.IsFaulted || task.IsCanceled)
        {
            Debug.LogWarning("asyn failed");
            return;
        }
        // The task has already completed, so this returns its result without waiting.
        var result = await task;
        if (inOrOut == VirtualInOut.VirtualIn)
        {
            // Item1 is the port name and Item2 is the ID returned by the plugin.
            HubDawProfileManager.Instance.SetVirtualInPortDeviceID(result.Item1, result.Item2);
        }
        else
        {
            HubDawProfileManager.Instance.SetVirtualOutPortDeviceID(result.Item1, result.Item2);
        }
        virtualPortCreatedCount++;
        CheckIfVirtualPortCreationIsComplete();
    }
    void CheckIfVirtualPortCreationIsComplete()
    {
        // Equality is enough because the count is reset before each round and rises by one per
        // opened port.
        if (virtualPortCreatedCount == virtualPortNeeded)
            isVirtualPortCreated = true;

    }
    async Task<(string, int)> MakeVirtualPortAsync(string portName, VirtualInOut inOrOut)
    {
        int id = -1;
        // Any value other than VirtualIn opens an output port.
        if (inOrOut == VirtualInOut.VirtualIn)
        {
            id = await MidiINPlugin.OpenVirtualPortAsync(portName);
        }
        else
        {
            id = await MidiOUTPlugin.OpenVirtualPortAsync(portName);
        }
        return (portName, id);
    }
}
}
