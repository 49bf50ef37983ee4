/*
 * Keeps, per virtual port name, the MIDI device id of the Hub's input ports and output ports in
 * two public dictionaries; setting a name again overwrites its id and logs the new one. Awake
 * keeps the first instance in the static Instance, destroys the GameObject of any later one, and
 * marks its object to survive scene loads.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanleVik.Utilities
{
/// <summary>
/// Keeps the MIDI device id of each of the Hub's virtual ports, by port name.
/// </summary>
public class HubDawProfileManager : MonoBehaviour
{
    public static HubDawProfileManager Instance;

    public Dictionary<string, int> VirtualInPortDeviceIDs = new Dictionary<string, int>();
    public Dictionary<string, int> VirtualOutPortDeviceIDs = new Dictionary<string, int>();

    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else if (Instance != this)
            Destroy(this.gameObject);

        DontDestroyOnLoad(this.gameObject);
    }
    public void SetVirtualInPortDeviceID(string portName, int deviceID)
    {
        VirtualInPortDeviceIDs[portName] = deviceID;
        Debug.Log("Virtual in port " + portName + " has device id " + deviceID);
    }
    public void SetVirtualOutPortDeviceID(string portName, int deviceID)
    {
        VirtualOutPortDeviceIDs[portName] = deviceID;
        Debug.Log("Virtual out port " + portName + " has device id " + deviceID);
    }
}
}
