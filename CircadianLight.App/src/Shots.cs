/*
 * Renders each settings tab and the wind-down and breathing windows to numbered PNG files. Run
 * clears earlier numbered shots, pins the place to a sample, and opens settings through the
 * controller. It then selects each tab in turn, waits, and saves it. After closing settings it
 * shows each reminder window, captures it and closes it. Settle gives layout and rendering time to
 * finish before each capture, and Save draws a window into a bitmap at its own pixel scaling.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CircadianLight.Core;

namespace CircadianLight.App;

/// Dev-only: render every Settings tab and the two new windows to PNG (README screenshots).
/// Only runs with --shots FOLDER, so it has no effect on the app proper.
internal static class Shots
{
    public static async Task Run(Controller app, string folder)
    {
        Directory.CreateDirectory(folder);
        foreach (var f in Directory.GetFiles(folder, "0*.png"))     // clear stale shots (don't delete unrelated files)
            File.Delete(f);
        // The shots show a fixed place, not wherever this computer happens to be
        Whereabouts.UseSample(new Place("Near Melbourne", -37.81, 144.96), "Australia/Melbourne");

        // The tabs' graphs show real colours, so the night's plan has to be up before we draw
        app.ShowSettings();
        // The ! only silences the null check; if the window is absent, the first use below throws.
        var settings = app.SettingsWindowForShots!;
        await Settle();
        var tabs = settings.Tabs;
        // Name i is saved while tab i is selected, so a new tab needs a name at the same position;
        // the 0 prefix keeps these files inside the cleanup pattern above.
        var names = new[] { "01-your-day", "02-colours", "03-apps", "04-reminders", "05-new-times" };
        for (var i = 0; i < names.Length; i++)
        {
            tabs.SelectedIndex = i;
            await Settle();
            Save(settings, Path.Combine(folder, names[i] + ".png"));
        }
        settings.Close();

        // The empty action means nothing runs if the reminder is acted on during the capture.
        NudgeWindow.Show(NudgeKind.WindDown, () => { }, 5);
        await Settle();
        // When no reminder window is current, no 06 file is written.
        if (NudgeWindow.Current is { } nudge) { Save(nudge, Path.Combine(folder, "06-wind-down.png")); nudge.Close(); }

        BreathingWindow.Show();
        await Task.Delay(2500);           // land mid-breath
        if (BreathingWindow.Current is { } breath) { Save(breath, Path.Combine(folder, "07-breathing.png")); breath.Close(); }
    }

    private static async Task Settle()
    {
        await Task.Delay(600);
        // An empty job at Background priority completes only after higher-priority work already
        // queued, such as layout and rendering, has run.
        await Dispatcher.UIThread.InvokeAsync(() => { }, DispatcherPriority.Background);
    }

    private static void Save(Window window, string path)
    {
        // A 400×300 window at scaling 1.5 gives a 600×450 pixel bitmap at 144 DPI, so the PNG
        // matches the pixels on screen.
        var scale = window.RenderScaling;
        using var bitmap = new RenderTargetBitmap(
            PixelSize.FromSize(window.Bounds.Size, scale), new Vector(96 * scale, 96 * scale));
        bitmap.Render(window);
        bitmap.Save(path);
        Log.Write("Screenshot " + Path.GetFileName(path));
    }
}
