using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Themes.Fluent;
using CircadianLight.App;

[assembly: AvaloniaTestApplication(typeof(CircadianLight.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CircadianLight.Tests;

/// <summary>The app's look without its start-up, so each test starts its own Controller as App does.</summary>
public class TestApp : Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<TestApp>()
        .UseSkia().UseHarfBuzz()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}

static class Setup
{
    /// <summary>The app folder, settings and stand-in files in a folder of the test run's own; the update check on this machine.</summary>
    [ModuleInitializer]
    internal static void Init()
    {
        var home = Path.Combine(Path.GetTempPath(), "circadianlight-tests-" + Environment.ProcessId);
        Directory.CreateDirectory(home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        port.Start();
        UpdatePort = ((System.Net.IPEndPoint)port.LocalEndpoint).Port;
        port.Stop();
        Environment.SetEnvironmentVariable("CIRCADIANLIGHT_UPDATE_URL", $"http://127.0.0.1:{UpdatePort}/latest");
    }

    public static int UpdatePort { get; private set; }

    /// <summary>A fresh app folder, with <paramref name="settings"/> saved when given, and a started Controller.</summary>
    public static Controller Start(Settings? settings = null, string? watch = null)
    {
        if (Directory.Exists(AppPaths.Folder)) Directory.Delete(AppPaths.Folder, true);
        Directory.CreateDirectory(AppPaths.Folder);
        settings?.Save(AppPaths.SettingsFile);
        if (watch is not null) File.WriteAllText(StandInWatch.File, watch);
        var controller = new Controller();
        controller.Start();
        return controller;
    }

    public static string Display() => File.ReadAllText(StandInDisplay.File);

    public static string Written(CircadianLight.Core.Target t) =>
        string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{t.Kelvin:F0} K {t.Brightness:F3} brightness");
}
