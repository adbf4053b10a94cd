/*
 * Runs the --probe diagnostic on Windows only, returning 1 elsewhere. It logs the gamma-range
 * registry value, then sends each temperature from 6500 K to 1700 K at two intensities through
 * WindowsGamma.TryFull and records each display's accept or refuse. After that it logs the
 * strength Apply reaches for three temperatures. The displays are restored in finally even if a
 * step throws, and the report goes to probe.txt in the app folder.
 */
using System.Text;
using CircadianLight.App.Platform.Windows;
using CircadianLight.Core;
using Microsoft.Win32;

namespace CircadianLight.App;

/// <summary>
/// `--probe`: try the output and report, for each display and a spread of temperatures, what the
/// graphics driver says. A ramp it refuses comes back `REFUSED`; one it accepts might still be a
/// no-op, which only a look at the screen can settle. The report is written to probe.txt.
/// </summary>
internal static class Probe
{
    public static int Run()
    {
        if (!OperatingSystem.IsWindows())
        {
            return 1;
        }

        StringBuilder log = new($"Circadian Light probe {DateTime.Now:dd/MM/yyyy HH:mm}{Environment.NewLine}");
        // Report the registry value that lets the driver accept a wider gamma range.
        var range = Registry.GetValue(
            "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ICM",
            "GdiICMGammaRange", null);
        // Registry.GetValue gives the null default here both when the value and when the key is
        // absent, and either case prints as not set.
        log.AppendLine($"GdiICMGammaRange: {range ?? "not set"}");

        // Sweep 6500 K down to 1700 K in 200 K steps, each temperature at 100% and 80%.
        var platform = new WindowsGamma();
        try
        {
            // From 6500 K to 1700 K in 200 K steps is 25 temperatures, so 50 ramps in all.
            for (var kelvin = Kelvin.Max; kelvin >= Kelvin.Min; kelvin -= 200)
            {
                foreach (var intensity in new[] { 1.0, 0.8 })
                {
                    var results = WindowsGamma.TryFull(new Target(kelvin, intensity)).ToList();
                    log.AppendLine($"{kelvin,5} K {intensity,4:P0}: " + string.Join("  |  ", results.Select(r => $"{r.Name}: {(r.Accepted ? "ok" : "REFUSED")}")));
                    // A short pause between ramps.
                    Thread.Sleep(60);
                }
            }
            log.AppendLine("Strongest accepted with the search, per display:");
            foreach (var kelvin in new[] { 4000, 2700, 1900 })
            {
                foreach (var result in platform.Apply(new Target(kelvin, 0.8)))
                {
                    log.AppendLine($"  {kelvin} K 80%: {result.Name}: {result.Strength:P0}");
                }
            }
        }
        finally
        {
            platform.Restore();
        }

        Directory.CreateDirectory(AppPaths.Folder);
        File.WriteAllText(Path.Combine(AppPaths.Folder, "probe.txt"), log.ToString());
        Log.Write("Probe run; results in probe.txt");
        return 0;
    }
}
