/*
 * The four maintenance switches each run one action and return an exit code without starting the
 * UI. Otherwise a named mutex keeps one instance per session. A later launch sets the ShowSignal
 * event and quits, while the first installs a crash handler that restores the displays and then
 * starts Avalonia.
 */
using System;
using System.Threading;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using CircadianLight.App.Platform.Windows;

namespace CircadianLight.App;

internal static class Program
{
    /// <summary>Signalled by a second launch.</summary>
    internal static readonly EventWaitHandle? ShowSignal = OperatingSystem.IsWindows()
        ? new EventWaitHandle(false, EventResetMode.AutoReset, "Local\\CircadianLight-PRIRIREN-show")
        : null;

    /// <summary>
    /// Handles the command-line switches, then starts the tray app as a single instance.
    /// </summary>
    [STAThread]
    public static int Main(string[] args)
    {
        // `--restore` puts the displays back to normal and exits.
        if (args is ["--restore", ..])
        {
            Displays.Create().Restore();
            return 0;
        }
        if (args is ["--probe", ..])
        {
            return Probe.Run();
        }
        if (args is ["--expand-range", ..])
        {
            // The range switches need the Windows registry, so other systems get exit code 1.
            return OperatingSystem.IsWindows() ? GammaRange.Expand() : 1;
        }
        if (args is ["--revert-range", ..])
        {
            return OperatingSystem.IsWindows() ? GammaRange.Revert() : 1;
        }

        // A second instance only signals the running one and exits.
        using var instance = new Mutex(initiallyOwned: true, "Local\\CircadianLight-PRIRIREN", out var first);
        // first is false when another process already owns the mutex. The using keeps ownership
        // until Main returns, which happens after the Avalonia lifetime ends.
        if (!first)
        {
            ShowSignal?.Set();
            return 0;
        }

        // Put the displays back if the process crashes.
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            Log.Write($"Crash: {e.ExceptionObject}");
            // Errors are swallowed because the process is already going down and the handler must
            // not throw again.
            try { Displays.Create().Restore(); } catch { }
        };

        // The app lives in the tray, so it only exits when asked to.
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args, Avalonia.Controls.ShutdownMode.OnExplicitShutdown);
        return 0;
    }

    /// <summary>Configures the Avalonia app.</summary>
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
        .UsePlatformDetect()
        .WithInterFont()
        .LogToTrace();
}
