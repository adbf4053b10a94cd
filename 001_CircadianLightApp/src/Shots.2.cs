using Avalonia;
using Avalonia.Media.Imaging;

namespace CircadianLight.App;

/// <summary>Test helper: renders our own windows to PNG so the interface can be reviewed.</summary>
internal static class Shots
{
    public static async Task Run(Controller app, string folder)
    {
        Directory.CreateDirectory(folder);
        foreach (var f in Directory.GetFiles(folder, "0*.png")) File.Delete(f);

        // The settings window: open it on each tab in turn.
        app.ShowSettings();
        var settings = app.SettingsWindowForShots;
        await Settle();
        var tabs = settings.Tabs;
        string[] names =
        [
            "01-your-day", "02-colours", "03-apps", "04-reminders", "05-new-times"
        ];
        for (int i = 0; i < names.Length; i++)
        {
            tabs.SelectedIndex = i;
            await Settle();
            Save(settings, Path.Combine(folder, names[i] + ".png"));
        }
        settings.Close();

        // A wind-down reminder.
        NudgeWindow.Show(CircadianLight.Core.NudgeKind.WindDown, () => { }, 5);
        await Settle();
        var nudge = NudgeWindow.Current;
        if (nudge is not null) { Save(nudge, Path.Combine(folder, "06-wind-down.png")); nudge.Close(); }

        // A floating window (breathing), captured after a short wait so its animation is mid-way.
        BreathingWindow.Show();
        await Task.Delay(2500);
        var bw = BreathingWindow.Current;
        if (bw is not null) { Save(bw, Path.Combine(folder, "07-breathing.png")); bw.Close(); }
    }

    private static async Task Settle()
    {
        await Task.Delay(600);
        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => { }, Avalonia.Threading.DispatcherPriority.Background);
    }

    private static void Save(Avalonia.Controls.Window window, string path)
    {
        var scaling = window.RenderScaling;
        using var bmp = new RenderTargetBitmap(
            PixelSize.FromSize(window.Bounds.Size, scaling), new Vector(96 * scaling, 96 * scaling));
        bmp.Render(window);
        bmp.Save(path);
        Log.Write("Screenshot " + Path.GetFileName(path));
    }
}
