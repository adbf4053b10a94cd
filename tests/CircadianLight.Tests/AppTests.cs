/*
 * Drives the Avalonia app headlessly through its Controller. Each test gets a fresh app folder
 * from Setup.Start, then works the settings window, the tray menu, the nudge and breathing cards,
 * and the update check. It then checks the line StandInDisplay wrote to display.txt, or what
 * Settings.Load reads back from disk. The helpers find controls by type and text in the logical
 * tree and raise click events directly instead of using pointer input. Every test that starts a
 * Controller ends it, either with Exit or with the tray's Exit item. The last classes cover
 * Program's command-line switches and Settings' load, save and app matching.
 */
using System.Net;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using CircadianLight.App;
using CircadianLight.Core;

namespace CircadianLight.Tests;

public class AppTests
{
    /// <summary>
    /// Returns the first control of type T in the window that matches; First throws when none does,
    /// so a missing control fails the test at that step.
    /// </summary>
    static T Find<T>(Window w, Func<T, bool> which) where T : Control => w.GetLogicalDescendants().OfType<T>().First(which);
    static Button ButtonOf(Window w, string text) => Find<Button>(w, b => b.Content as string == text);
    /// <summary>
    /// Raises the Click routed event straight on the button, without any pointer input.
    /// </summary>
    static void Click(Button b) => b.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
    /// <summary>
    /// Sets the first TextBox in the window, which these tests use as the wake time field.
    /// </summary>
    static void Type(Window w, string wake)
    {
        Find<TextBox>(w, _ => true).Text = wake;
        // Runs the queued dispatcher jobs so the new text reaches validation and the Save button's
        // state before the test checks them.
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// Looks up an item on the first tray icon of the current application, matched by the start of
    /// its header because some headers carry more text.
    /// </summary>
    static NativeMenuItem Menu(string startsWith) =>
        TrayIcon.GetIcons(Application.Current!)![0].Menu!.Items.OfType<NativeMenuItem>().First(i => i.Header!.StartsWith(startsWith));
    /// <summary>
    /// Clicks the tray item through the exporter bridge, the same route the platform menu uses.
    /// </summary>
    static void Choose(string startsWith) => ((INativeMenuItemExporterEventsImplBridge)Menu(startsWith)).RaiseClicked();

    /// <summary>
    /// The second TextBlock of a card, which these tests read as the body under its title.
    /// </summary>
    static string Body(Window card) => card.GetLogicalDescendants().OfType<TextBlock>().ElementAt(1).Text!;

    /// <summary>
    /// With no settings file, Start opens the settings window; once a settings file exists, it does
    /// not.
    /// </summary>
    [AvaloniaFact]
    public void First_launch_opens_settings_and_a_later_one_does_not()
    {
        var first = Setup.Start();
        Assert.NotNull(first.SettingsWindowForShots);
        first.Exit();
        var later = Setup.Start(new Settings());
        Assert.Null(later.SettingsWindowForShots);
        // Replaces the log file with a directory of the same name, so Exit has to finish while the
        // log path cannot be written as a file.
        File.Delete(AppPaths.LogFile);
        Directory.CreateDirectory(AppPaths.LogFile);
        later.Exit();
    }

    [AvaloniaFact]
    public void Every_tick_sets_the_display_to_the_curve_and_save_writes_settings()
    {
        var app = Setup.Start(new Settings());
        // Allows 5 K either way, because the curve is sampled here a moment after the tick that
        // set Current.
        Assert.InRange(app.Current.Kelvin - Curve.At(app.Settings.Schedule, DateTime.Now).Kelvin, -5, 5);
        // Written formats only kelvin and brightness, so StartsWith ignores the white-point part
        // of the display line.
        Assert.StartsWith(Setup.Written(app.Current), Setup.Display());

        app.ShowSettings();
        var window = app.SettingsWindowForShots!;
        Type(window, "07:00");
        Click(ButtonOf(window, "Save"));
        // Checked both on disk and in memory: Save must write the file and also update the running
        // schedule.
        Assert.Equal(new TimeOnly(7, 0), Settings.Load(AppPaths.SettingsFile).Schedule.Wake);
        Assert.Equal(new TimeOnly(7, 0), app.Settings.Schedule.Wake);
        // After Save, the display must match the curve for the new wake time, with today's sunset
        // taken into account.
        Assert.StartsWith(Setup.Written(Curve.At(app.Settings.Schedule, DateTime.Now, app.SunsetToday())), Setup.Display());
        app.Exit();
    }

    [AvaloniaFact]
    public void Settings_window_refuses_to_save_what_is_not_valid()
    {
        var app = Setup.Start(new Settings());
        app.ShowSettings();
        var window = app.SettingsWindowForShots!;
        // "7am" is not 24-hour HH:mm, so Save turns off and the message appears.
        Type(window, "7am");
        Assert.False(ButtonOf(window, "Save").IsEnabled);
        Assert.Contains(window.GetLogicalDescendants().OfType<TextBlock>(), t => t.Text == "Wake time isn't a time. Use 24-hour HH:mm, e.g. 06:30.");
        Click(ButtonOf(window, "Save"));
        // The click on the disabled Save must leave the default wake of 06:30 on disk.
        Assert.Equal(new TimeOnly(6, 30), Settings.Load(AppPaths.SettingsFile).Schedule.Wake);

        // A wake of 20:00 against the default 22:30 bed is 2.5 hours apart, under the 8-hour
        // minimum.
        Type(window, "20:00");
        Assert.False(ButtonOf(window, "Save").IsEnabled);
        Assert.Contains(window.GetLogicalDescendants().OfType<TextBlock>(), t => t.Text == "Wake and bed times must be at least 8 hours apart.");
        app.Exit();
    }

    [AvaloniaFact]
    public void Settings_window_shows_the_saved_settings_and_saves_them_back_unchanged()
    {
        var today = DateOnly.FromDateTime(DateTime.Now);
        // Every field the window shows is set away from its default, so a field the window drops
        // or alters on save shows up as a difference.
        var saved = new Settings
        {
            Schedule = new Schedule
            {
                Wake = new(7, 0), Bed = new(23, 0), WeekendWake = new(9, 0), Place = new Place("Custom", 1.5, -2.25),
                Move = new MovePlan(today, new(7, 0), new(23, 0), new(9, 0), new(1, 0), 30), NightKelvin = 2000, EveningBrightness = 0.85,
                Profile = "Custom",
            },
            PauseForApps = ["photo", "Lightroom"],
            Nudges = new NudgeSettings { WindDown = false, CoffeeCutoff = true, EyeFocus = new(true, 20), EyeFocusSeconds = 10, Water = new(true, 45) },
            PauseHotkey = false, CheckForUpdates = false,
        };
        var app = Setup.Start(saved);
        app.ShowSettings();
        Click(ButtonOf(app.SettingsWindowForShots!, "Save"));
        var again = Settings.Load(AppPaths.SettingsFile);
        Assert.Equal(saved.Schedule, again.Schedule);
        Assert.Equal(saved.Nudges, again.Nudges);
        Assert.Equal(saved.PauseForApps, again.PauseForApps);
        // Compares both flags together in one tuple.
        Assert.Equal((false, false), (again.PauseHotkey, again.CheckForUpdates));
        app.Exit();
    }

    [AvaloniaFact]
    public async Task Preview_steps_the_screen_through_the_day_and_stops()
    {
        var app = Setup.Start(new Settings());
        app.ShowSettings();
        var window = app.SettingsWindowForShots!;
        Click(ButtonOf(window, "Preview my day"));
        // Gives the preview half a second to start stepping before its target is compared.
        await Task.Delay(500);
        Assert.NotNull(app.Preview);
        // While a preview runs, Current is the preview target, and that is what the display holds.
        Assert.Equal(app.Preview, app.Current);
        Assert.StartsWith(Setup.Written(app.Current), Setup.Display());
        Click(ButtonOf(window, "Stop preview"));
        Assert.Null(app.Preview);
        app.Exit();
    }

    [AvaloniaFact]
    public void Tray_menu_pauses_resumes_breathes_opens_settings_and_exits()
    {
        var app = Setup.Start(new Settings());
        Choose("Pause for 1 hour");
        Assert.True(app.Paused);
        // A pause puts 6500 K at full brightness on the display.
        Assert.StartsWith("6500 K 1.000", Setup.Display());
        Choose("Resume now");
        Assert.False(app.Paused);
        Choose("Pause until morning");
        // Pause until morning sets PausedUntil to the next wake after now, within a minute, and
        // saves it to disk.
        Assert.Equal(Curve.NextWake(app.Settings.Schedule, DateTime.Now), app.Settings.PausedUntil!.Value, TimeSpan.FromMinutes(1));
        Assert.Equal(app.Settings.PausedUntil, Settings.Load(AppPaths.SettingsFile).PausedUntil);
        Choose("Breathe for a minute");
        Assert.NotNull(BreathingWindow.Current);
        BreathingWindow.Current!.Close();
        Choose("Settings");
        Assert.NotNull(app.SettingsWindowForShots);
        // Resumes before Exit, so the neutral line checked next can only come from exiting.
        Choose("Resume now");
        Choose("Exit");
        Assert.StartsWith("6500 K 1.000", Setup.Display());
    }

    [AvaloniaFact]
    public async Task Eye_card_counts_down_and_closes_and_gratitude_prompts_rotate()
    {
        // The eye card counts down from 2 seconds: it shows "… 2", then "… 1" after 1.3 s, and
        // after 2.5 s in all it is hidden.
        NudgeWindow.Show(NudgeKind.EyeFocus, () => { }, 2);
        var eye = NudgeWindow.Current!;
        Assert.Equal("Change focus", eye.GetLogicalDescendants().OfType<TextBlock>().First().Text);
        Assert.EndsWith("… 2", Body(eye));
        await Task.Delay(1300);
        Assert.EndsWith("… 1", Body(eye));
        await Task.Delay(1200);
        Assert.False(eye.IsVisible);

        NudgeWindow.Show(NudgeKind.Gratitude, () => { });
        var first = Body(NudgeWindow.Current!);
        // Two gratitude cards shown one after the other must not repeat the same prompt.
        NudgeWindow.Show(NudgeKind.Gratitude, () => { });
        Assert.NotEqual(first, Body(NudgeWindow.Current!));
        NudgeWindow.Current!.Close();

        var breathed = false;
        // The wind-down card's button runs the callback handed to Show.
        NudgeWindow.Show(NudgeKind.WindDown, () => breathed = true);
        Click(ButtonOf(NudgeWindow.Current!, "Breathe for a minute"));
        Assert.True(breathed);
    }

    [AvaloniaFact]
    public async Task Breathing_window_swells_is_shown_once_and_escape_closes_it()
    {
        BreathingWindow.Show();
        var window = BreathingWindow.Current!;
        // A second Show keeps the open window rather than opening another.
        BreathingWindow.Show();
        Assert.Same(window, BreathingWindow.Current);
        await Task.Delay(1500);
        // After 1.5 s the circle has grown past 40 wide and the prompt reads "Breathe in".
        Assert.True(window.GetLogicalDescendants().OfType<Avalonia.Controls.Shapes.Ellipse>().Single().Width > 40);
        Assert.Contains(window.GetLogicalDescendants().OfType<TextBlock>(), t => t.Text == "Breathe in");
        // Escape closes the window and clears Current.
        window.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Escape });
        Assert.Null(BreathingWindow.Current);
    }

    [AvaloniaFact]
    public async Task Update_check_shows_a_card_and_a_menu_item_for_a_newer_version()
    {
        // Setup pointed the app's update URL at this port, so the check reaches this listener,
        // which answers one request with a higher version.
        using var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{Setup.UpdatePort}/");
        server.Start();
        _ = Task.Run(async () =>
        {
            var context = await server.GetContextAsync();
            var body = """{"Version":"9.9.9","Page":"https://example.org/download"}"""u8.ToArray();
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        });
        var app = Setup.Start(new Settings());
        // Waits 22 seconds for the check to run and its reply to arrive.
        await Task.Delay(TimeSpan.FromSeconds(22));
        Assert.Equal("Circadian Light 9.9.9 is out", NudgeWindow.Current!.GetLogicalDescendants().OfType<TextBlock>().First().Text);
        Assert.NotNull(Menu("Version 9.9.9 is out"));
        // A check that succeeds also records its time in the saved settings.
        Assert.NotNull(Settings.Load(AppPaths.SettingsFile).LastUpdateCheck);
        app.Exit();
    }

    [AvaloniaFact]
    public async Task A_listed_app_in_front_puts_the_colours_back_until_it_leaves()
    {
        // The listed line "photo" matches Photoshop, so the colours return to neutral while it is
        // in front.
        var app = Setup.Start(new Settings { PauseForApps = ["photo"] }, watch: "app=Photoshop\n");
        await Task.Delay(1500);
        Assert.Equal("Photoshop", app.PausedForApp);
        Assert.Equal("Paused while Photoshop is in front", app.StatusText);
        Assert.StartsWith("6500 K 1.000", Setup.Display());
        // Rewrites watch.txt so that a different app is in front.
        File.WriteAllText(StandInWatch.File, "app=Editor\n");
        await Task.Delay(1500);
        Assert.Null(app.PausedForApp);
        // The app that left the front is kept in RecentApps.
        Assert.Contains("Editor", app.RecentApps);
        app.Exit();
    }

    [AvaloniaFact]
    public void Night_mode_and_a_display_that_holds_back_are_noted()
    {
        // The line strength=0.5 makes StandInDisplay report half strength, which the note shows as
        // 50; nightmode=true yields the night mode note.
        var app = Setup.Start(new Settings(), watch: "nightmode=true\nstrength=0.5\n");
        Assert.StartsWith("Windows Night Light is on", app.NightModeNote);
        Assert.StartsWith("Stand-in display: 50", app.LimitNote);
        Assert.Contains("of the change", app.LimitNote);
        app.Exit();
        var plain = Setup.Start(new Settings());
        // With neither line present, both notes are empty strings.
        Assert.Equal(("", ""), (plain.NightModeNote, plain.LimitNote));
        plain.Exit();
    }

    [AvaloniaFact]
    public void A_finished_move_becomes_the_usual_times()
    {
        // The move began five days ago: shifting wake 06:30→08:00 and bed 22:30→00:00 is 90
        // minutes each, which takes two days at 60 a day.
        var start = DateOnly.FromDateTime(DateTime.Now).AddDays(-5);
        var app = Setup.Start(new Settings { Schedule = new Schedule { Move = new MovePlan(start, new(6, 30), new(22, 30), new(8, 0), new(0, 0), 60) } });
        Assert.Null(app.Settings.Schedule.Move);
        Assert.Equal((new TimeOnly(8, 0), new TimeOnly(0, 0)), (app.Settings.Schedule.Wake, app.Settings.Schedule.Bed));
        // Start folds the finished plan into the usual times and saves the result.
        Assert.Equal(app.Settings.Schedule, Settings.Load(AppPaths.SettingsFile).Schedule);
        app.Exit();
    }

    [AvaloniaFact]
    public async Task Shots_write_every_tab_and_window_as_png()
    {
        var app = Setup.Start(new Settings());
        var folder = Path.Combine(AppPaths.Folder, "shots");
        await Shots.Run(app, folder);
        Assert.Equal(["01-your-day.png", "02-colours.png", "03-apps.png", "04-reminders.png", "05-new-times.png", "06-wind-down.png", "07-breathing.png"],
            Directory.GetFiles(folder).Select(Path.GetFileName).Order());
        // 0x89 is the first byte of the PNG signature.
        Assert.All(Directory.GetFiles(folder), f => Assert.Equal(0x89, File.ReadAllBytes(f)[0]));
        app.Exit();
    }
}

public class ProgramTests
{
    [Fact]
    public void Switches_restore_the_display_and_a_second_launch_exits()
    {
        Directory.CreateDirectory(AppPaths.Folder);
        // Writes a warm line first, so the neutral line can only come from --restore.
        File.WriteAllText(StandInDisplay.File, "2700 K");
        Assert.Equal(0, Program.Main(["--restore"]));
        Assert.StartsWith("6500 K 1.000 brightness, white point 1.0000 1.0000 1.0000", File.ReadAllText(StandInDisplay.File));
        // The range and probe switches are expected to return 1 here.
        Assert.Equal(1, Program.Main(["--probe"]));
        Assert.Equal(1, Program.Main(["--expand-range"]));
        Assert.Equal(1, Program.Main(["--revert-range"]));

        // While this mutex is held, Main with no switches must return 0 without starting.
        using var running = new Mutex(true, "Local\\CircadianLight-PRIRIREN", out _);
        Assert.Equal(0, Program.Main([]));
    }
}

public class SettingsTests
{
    [Fact]
    public void Settings_round_trip_and_a_bad_or_missing_file_gives_defaults()
    {
        // Uses a subfolder so this round trip does not touch the app's own settings file.
        var path = Path.Combine(AppPaths.Folder, "round-trip", "settings.json");
        var settings = new Settings
        {
            Schedule = new Schedule { Place = new Place("Melbourne", -37.82, 144.97), WeekendBed = new(23, 45), Move = new MovePlan(new(2026, 12, 1), new(6, 30), new(22, 30), new(8, 0), new(0, 0), 30) },
            PausedUntil = new DateTime(2026, 12, 24, 7, 0, 0), PauseForApps = ["Photoshop"],
            Nudges = new NudgeSettings { Gratitude = new(true, 30) }, LastUpdateCheck = new DateTime(2026, 12, 20),
        };
        settings.Save(path);
        var loaded = Settings.Load(path);
        Assert.Equal(settings.Schedule, loaded.Schedule);
        Assert.Equal(settings.Nudges, loaded.Nudges);
        Assert.Equal((settings.PausedUntil, settings.LastUpdateCheck), (loaded.PausedUntil, loaded.LastUpdateCheck));
        Assert.Equal(settings.PauseForApps, loaded.PauseForApps);

        // Broken JSON loads as default settings, and so does a path with no file.
        File.WriteAllText(path, "{ not json");
        Assert.Equal(new Schedule(), Settings.Load(path).Schedule);
        Assert.Equal(new NudgeSettings(), Settings.Load(path + ".missing").Nudges);
    }

    [Fact]
    public void An_app_pauses_when_a_listed_line_is_part_of_its_name()
    {
        var settings = new Settings { PauseForApps = ["photo", "Lightroom"] };
        // PausesFor matches a listed line anywhere in the name, ignoring case; it returns false
        // for null and for an empty list.
        Assert.True(settings.PausesFor("Adobe Photoshop"));
        Assert.True(settings.PausesFor("lightroom"));
        Assert.False(settings.PausesFor("Firefox"));
        Assert.False(settings.PausesFor(null));
        Assert.False(new Settings().PausesFor("Photoshop"));
    }
}
