/*
 * Drives CompatibilityChecker through the example's scene, which accepts VR versions 1 and 2 and
 * plugin version 4. The first test expects app version 3.1.0 and the malformed abc to put a line
 * naming the device and IP in the VR warning, in the negative colour, and 2.0.7 to empty it. The
 * second expects plugin 1.5.0 to warn, a dotless 14 to leave that warning as it was, and 1.4.0 to
 * set it to a single space.
 */
using LanleVik;
using Xunit;

public class CompatibilityCheckerTests
{
    [Fact]
    public void AppVersionIsCompatibleNotCompatibleOrMalformed()
    {
        using var scene = Hub.Start();
        var checker = scene.checker;

        Assert.Equal(VersionCompatability.Notcompatible, checker.CheckIfControllerIsCompatiable("Vive", "127.0.0.2", "3.1.0"));
        Assert.Contains("Device Vive, with the IP address of 127.0.0.2 ", scene.vrWarning.text);
        Assert.Equal(DefaultSettings.IndicatorNegativeColor, scene.vrWarning.color);

        Assert.Equal(VersionCompatability.Compatible, checker.CheckIfControllerIsCompatiable("Quest", "127.0.0.1", "2.0.7"));
        Assert.Equal("", scene.vrWarning.text);

        Assert.Equal(VersionCompatability.VersionMalformed, checker.CheckIfControllerIsCompatiable("Rift", "127.0.0.3", "abc"));
        Assert.Contains("Device Rift, with the IP address of 127.0.0.3 ", scene.vrWarning.text);
    }

    [Fact]
    public void PluginWarningFollowsTheSecondNumberAndIgnoresAVersionWithNoDot()
    {
        using var scene = Hub.Start();

        scene.Do("plugin 1.5.0");
        string warning = scene.pluginWarning.text;
        Assert.Contains("incompatible", warning);
        Assert.Equal(DefaultSettings.IndicatorNegativeColor, scene.pluginWarning.color);

        scene.Do("plugin 14");
        Assert.Equal(warning, scene.pluginWarning.text);

        scene.Do("plugin 1.4.0");
        Assert.Equal(" ", scene.pluginWarning.text);
    }
}
