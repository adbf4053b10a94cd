using CircadianLight.App.Platform.Mac;
using CircadianLight.App.Platform.Windows;
using CircadianLight.Core;

namespace CircadianLight.App;

internal static class Displays
{
    public static IDisplayAdjuster Create() =>
        OperatingSystem.IsWindows() ? new WindowsGamma()
        : OperatingSystem.IsMacOS() ? new MacGamma()
        : new StandInDisplay();

    /// <summary>Fullscreen and idle watching. OS details live where the platform does.</summary>
    public static ISystemWatch Watch() =>
        OperatingSystem.IsWindows() ? new WindowsWatch()
        : OperatingSystem.IsMacOS() ? new MacWatch()
        : new StandInWatch();

    /// <summary>For the messages that name the limiting system</summary>
    public static string Os => OperatingSystem.IsMacOS() ? "Mac" : "Windows";
}
