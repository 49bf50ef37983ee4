using UnityEngine;

namespace LanleVik
{
/// <summary>
/// Values shared across the Hub: the colour of negative indicators and the port the controller
/// apps listen on for OSC.
/// </summary>
public static class DefaultSettings
{
    public static readonly Color IndicatorNegativeColor = new Color(1f, 0.2f, 0.2f, 1f);

    public const int defaultVrOscPort = 9000;
}
}
