namespace LanleVik.Utilities
{
/// <summary>
/// The names of the Hub's virtual MIDI ports. Each holds "ControlRoom", the word by which
/// MidiVirtualPortCreator recognises them.
/// </summary>
public static class DefaultVirtualPorts
{
    static readonly string[] virtualInPorts = { "ControlRoom In 1", "ControlRoom In 2", "ControlRoom In 3" };
    static readonly string[] virtualOutPorts = { "ControlRoom Out 1", "ControlRoom Out 2", "ControlRoom Out 3" };

    public static string[] GetVirtualInPorts()
    {
        return virtualInPorts;
    }
    public static string[] GetVirtualOutPorts()
    {
        return virtualOutPorts;
    }
}
}
