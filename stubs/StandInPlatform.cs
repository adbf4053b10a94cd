/*
 * STAND-IN, not platform code: on systems other than Windows and macOS (Linux, CI) there are no
 * gamma ramps this app drives, nor a foreground window or idle time it reads. This stands in for
 * the display hardware and the system watch so the app runs here:
 *  - StandInDisplay.Apply writes the white point and brightness it would set to display.txt in the
 *    app folder, and Restore writes the neutral one; a line "strength=0.5" in watch.txt makes it a
 *    display that takes only that much of the change;
 *  - StandInWatch reads the app in front, full screen, idle seconds and the system's night mode
 *    from watch.txt in the app folder, lines "app=NAME", "fullscreen=true", "idle=SECONDS",
 *    "nightmode=true", which a tester writes; starting at sign-in is the marker file login.txt.
 */
using System.Globalization;
using CircadianLight.Core;

namespace CircadianLight.App;

internal sealed class StandInDisplay : IDisplayAdjuster
{
    public static string File => Path.Combine(AppPaths.Folder, "display.txt");

    public IReadOnlyList<DisplayResult> Apply(Target target)
    {
        var strength = double.TryParse(StandInWatch.Read("strength"), CultureInfo.InvariantCulture, out var s) ? s : 1;
        Write(target, strength);
        return [new DisplayResult("Stand-in display", strength)];
    }

    public void Restore() => Write(new Target(Kelvin.Max, 1), 1);

    private static void Write(Target target, double strength)
    {
        var white = target.WhitePoint.Scaled(strength);
        var brightness = 1 + (target.Brightness - 1) * strength;
        Directory.CreateDirectory(AppPaths.Folder);
        System.IO.File.WriteAllText(File, string.Create(CultureInfo.InvariantCulture,
            $"{target.Kelvin:F0} K {brightness:F3} brightness, white point {white.R:F4} {white.G:F4} {white.B:F4}\n"));
    }
}

internal sealed class StandInWatch : ISystemWatch
{
    public static string File => Path.Combine(AppPaths.Folder, "watch.txt");
    private static string LoginMarker => Path.Combine(AppPaths.Folder, "login.txt");

    public string? ForegroundApp() => Read("app");

    public bool ForegroundIsFullScreen() => Read("fullscreen") == "true";

    public TimeSpan IdleTime() =>
        double.TryParse(Read("idle"), CultureInfo.InvariantCulture, out var seconds) ? TimeSpan.FromSeconds(seconds) : TimeSpan.Zero;

    public bool? OsNightModeOn() => Read("nightmode") is { } on ? on == "true" : null;

    public bool StartsAtLogin
    {
        get => System.IO.File.Exists(LoginMarker);
        set
        {
            if (!value) { System.IO.File.Delete(LoginMarker); return; }
            Directory.CreateDirectory(AppPaths.Folder);
            System.IO.File.WriteAllText(LoginMarker, Environment.ProcessPath);
        }
    }

    internal static string? Read(string key)
    {
        if (!System.IO.File.Exists(File)) return null;
        return System.IO.File.ReadLines(File).Select(l => l.Split('=', 2)).Where(p => p.Length == 2 && p[0].Trim() == key)
            .Select(p => p[1].Trim()).LastOrDefault();
    }
}
