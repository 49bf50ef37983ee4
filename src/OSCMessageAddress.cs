namespace LanleVik
{
/// <summary>
/// The last part of an OSC address, by its number: "/ControlRoom/1/" followed by it.
/// </summary>
public enum OSCMessageAddress
{
    Ping
}
}
