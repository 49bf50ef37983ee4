/*
 * Compares version strings reported by connected controllers and by the DAW plugin against lists
 * set in the Inspector, and writes a warning into one of two text fields when they differ. A
 * controller check reads the first dot-separated number and returns a VersionCompatability result.
 * A plugin check reads the second number and returns nothing, so its outcome shows only in its own
 * text field. Each check overwrites its own field, so the most recent check decides what the user
 * sees. The first instance becomes Instance and is kept across scene loads.
 */
using UnityEngine;
using TMPro;
using System;
using LanleVik;

namespace LanleVik.Utilities
{
public class CompatibilityChecker : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; any later copy destroys its own game object.
    /// </summary>
    public static CompatibilityChecker Instance;
    [SerializeField]
    int[] compatiableVRVersion;

    [SerializeField]
    int[] compatiablePluginVersion;

    [SerializeField]
    TMP_Text HubVRWarningDisplay;
    [SerializeField]
    TMP_Text PluginWarningDisplay;

    /// <summary>
    /// Held as fields, so they keep the parts of the latest check until the next one.
    /// </summary>
    string[] SplitControllerVersion;

    string[] SplitPluginVersion;

    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else if (Instance != this)
            Destroy(this.gameObject);

        DontDestroyOnLoad(this.gameObject);
    }
    public void HideControllerVersionWarning()
    {
        HubVRWarningDisplay.text = "";
    }
    public VersionCompatability CheckIfControllerIsCompatiable(string deviceName, string deviceIp,string ControlerVersion)
    {
        SplitControllerVersion = ControlerVersion.Split('.');

        if (SplitControllerVersion.Length < 1)
        {

            HubVRWarningDisplay.color = DefaultSettings.IndicatorNegativeColor;
            HubVRWarningDisplay.text =  ComposeAppIncompatibleMessage(deviceName, deviceIp);

            return VersionCompatability.VersionMalformed;
        }

        int controllerVersion = -1;

        // A major number that does not parse makes the version malformed.
        if (!Int32.TryParse(SplitControllerVersion[0], out controllerVersion))
        {
            HubVRWarningDisplay.color = DefaultSettings.IndicatorNegativeColor;
            HubVRWarningDisplay.text = ComposeAppIncompatibleMessage(deviceName, deviceIp);

            return VersionCompatability.VersionMalformed;
        }


        // Example: "2.1.0" parses to 2, which is compatible only if 2 is in the list; the minor
        // and patch parts are never read.
        for (int i = 0; i < compatiableVRVersion.Length; i++)
        {
            if (controllerVersion == compatiableVRVersion[i])
            {
                HideControllerVersionWarning();
                return VersionCompatability.Compatible;
            }
        }
        // Reached when no entry matched, which includes an empty list.
        HubVRWarningDisplay.color = DefaultSettings.IndicatorNegativeColor;
        HubVRWarningDisplay.text = ComposeAppIncompatibleMessage(deviceName, deviceIp);

        return VersionCompatability.Notcompatible;
    }
    string ComposeAppIncompatibleMessage(string devicename, string ipaddress)
    {
        return "Device " + devicename + ", with the IP address of " + ipaddress + " is running an incompatible version of ControlRoom App. Please ensure both ControlRoom Hub and ControlRoom app are up-to-date. Mismatched versions may cause unexpected behavior.";
    }
    public void CheckIfPluginIsCompatiable(string PluginVersion)
    {
        SplitPluginVersion = PluginVersion.Split('.');
        if (SplitPluginVersion.Length < 2)
        {
            return;
        }

        // The second field is compared, so for "1.4.2" the value checked is 4.
        int pluginVersion = int.Parse(SplitPluginVersion[1]);


        for (int i = 0; i < compatiablePluginVersion.Length; i++)
        {
            if (pluginVersion == compatiablePluginVersion[i])
            {
                // A single space, not an empty string, is what clears the plugin warning.
                PluginWarningDisplay.text = " ";
                return;
            }
        }
        PluginWarningDisplay.color = DefaultSettings.IndicatorNegativeColor;
        PluginWarningDisplay.text = "The ControlRoom plugin on your DAW is incompatible  with this version of the Hub, Please ensure both ControlRoom Hub and ControlRoom plugin are up-to-date. Mismatched versions may cause unexpected behavior.";
    }
}
}
