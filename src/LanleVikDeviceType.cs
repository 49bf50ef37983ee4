/*
 * The kinds of device: the Hub, VR headsets, phones, or unknown.
 */
namespace LanleVik
{
public enum LanleVikDeviceType
{
    Hub,
    VRVive,
    VRRift,
    VRQuest,
    MobileIphone,
    MobileAndroid,
    UnKnown
}
}
