/*
 * The direction of a virtual MIDI port: input or output.
 */
namespace LanleVik.Utilities
{
public enum VirtualInOut
{
    VirtualIn,
    VirtualOut
}
}
