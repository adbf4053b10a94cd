using System.Diagnostics;
using System.Net.Http.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CircadianLight.App.Platform.Mac;
using CircadianLight.App.Platform.Windows;
using CircadianLight.Core;

namespace CircadianLight.App;

/// <summary>Owns the schedule, the tray icon and the settings window.</summary>
internal sealed class Controller
{
    private static readonly Target Neutral = new(Kelvin.Max, 1);
    private static readonly string LimitHint = !OperatingSystem.IsWindows() ? ""
        : GammaRange.IsExpanded() ? ". Restart Windows to allow full warmth."
        : ". Reinstall with \"Allow full warmth\" ticked to lift it.";
    private static readonly Version ThisVersion =
        typeof(Controller).Assembly.GetName().Version ?? new Version(0, 0, 0);

    private readonly IDisplayAdjuster _displays = Displays.Create();
    private readonly ISystemWatch _watch = Displays.Watch();
    private readonly NudgeScheduler _nudges = new();
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(30) };
    private readonly DispatcherTimer _watchTimer = new() { Interval = TimeSpan.FromSeconds(1) };
    private readonly TrayIcon _tray = new() { ToolTipText = "Circadian Light" };
    private readonly List<string> _recentApps = new();
    private SettingsWindow? _window;
    private IDisposable? _hotkey;
    private string _menuKey = "";

    // Sunset doesn't move inside a day, and looking it up isn't free
    private (DateOnly Day, Place? Place, TimeOnly? Sunset) _sun;
    private bool _nightModeWarned;

    public ISystemWatch Watch => _watch;

    /// <summary>While set, the tray stops steering the screen: the settings window sets
    /// this for its preview</summary>
    public Target? Preview { get; set; }

    public Settings Settings { get; private set; } = Settings.Load(AppPaths.SettingsFile);

    public Target Current { get; private set; } = Neutral;

    /// <summary>What limited the change, if anything: the backend runs out before the
    /// target does on hardware that clamps low, e.g. a MacBook built-in</summary>
    public string LimitNote { get; private set; } = "";

    /// <summary>Set while Windows' own Night Light is on: it writes over the same
    /// output, so position 0 (normal colours) can't be what the screen shows</summary>
    public string NightModeNote { get; private set; } = "";

    public bool Paused => Settings.PausedUntil is { } until && DateTime.Now < until;

    /// <summary>The app that's been left in front, while the screen is backed off for it</summary>
    public string? PausedForApp { get; private set; }

    /// <summary>Apps seen in front lately, most recent first, for the ignore list to offer</summary>
    public IReadOnlyList<string> RecentApps => _recentApps;

    /// <summary>Fires when the tray state changes, so the open settings window can catch up</summary>
    public event Action? Changed;

    public void Start()
    {
        _tray.Clicked += (_, _) => ShowSettings();
        Application.Current!.SetValue(TrayIcon.IconsProperty, new TrayIcons { _tray });

        _timer.Tick += (_, _) => Tick(checkNudges: true);
        _timer.Start();

        _watchTimer.Tick += (_, _) => WatchForeground();
        _watchTimer.Start();

        ApplyHotkey();

        // Not the first thing: let the screen settle, and never over the first screen
        DispatcherTimer.RunOnce(() => CheckForUpdatesAsync(), TimeSpan.FromSeconds(20));
        var recheck = new DispatcherTimer { Interval = TimeSpan.FromHours(6) };
        recheck.Tick += (_, _) => CheckForUpdatesAsync();
        recheck.Start();

        // A second launch can't bring up a window (the tray is all there is), so it
        // signals this one to show its settings
        if (Program.ShowSignal is { } signal)
            new Thread(() =>
            {
                while (signal.WaitOne())
                    Dispatcher.UIThread.Post(ShowSettings);
            })
            { IsBackground = true }.Start();

        Log.Write("Started");
        Tick();

        // First launch: show the window so there's no guessing what the app does
        if (!File.Exists(AppPaths.SettingsFile))
            ShowSettings();
    }

    public void Tick(bool checkNudges = false)
    {
        var now = DateTime.Now;

        if (Settings.PausedUntil is { } until && now >= until)
        {
            Settings.PausedUntil = null;
            SaveQuietly();
            Toast.Show("Circadian Light has resumed.", warn: false);
        }

        // A morning finished: the times it had set become the routine, so it goes back
        // to pausing while you sleep instead of walking the boundary all day
        if (Settings.Schedule.Move is { } move && move.IsComplete(DateOnly.FromDateTime(now)))
        {
            Settings.Schedule = Settings.Schedule with { Wake = move.ToWake, Bed = move.ToBed, Move = null };
            Log.Write($"Move finished: wake {move.ToWake:HH:mm}, bed {move.ToBed:HH:mm}");
            Save($"You're on your new times: wake {move.ToWake:HH:mm}, bed {move.ToBed:HH:mm}.");
        }

        // Backing off for another app is a tray decision like pausing, so it lives
        // where the tray's colours live; the settings preview still wins while it's
        // open, because that's you watching it move
        var active = Preview
            ?? (Paused || PausedForApp is not null ? Neutral
                : Curve.At(Settings.Schedule, now, SunsetToday()));
        Current = active;

        var results = _displays.Apply(active);

        UpdateLimitNote(results);
        CheckNightMode();

        if (checkNudges && Preview is null)
        {
            var busy = Paused || PausedForApp is not null || _watch.ForegroundIsFullScreen();
            if (_nudges.Tick(now, Settings.Schedule, Settings.Nudges, _watch.IdleTime(), busy) is
                    { } nudge)
            {
                Log.Write($"Reminder: {nudge}");
                NudgeWindow.Show(nudge, Breathe, Settings.Nudges.EyeFocusSeconds);
            }
        }

        UpdateTray();
        Changed?.Invoke();
    }

    /// <summary>The location's sunset today, in local time, or null when no place is set
    /// or the sun sets none today (polar day)</summary>
    public TimeOnly? SunsetToday()
    {
        var today = DateOnly.FromDateTime(DateTime.Now);
        var place = Settings.Schedule.Place;

        if (_sun.Day != today || _sun.Place != place)
            _sun = (today, place, SunTimes(place)?.Sunset);

        return _sun.Sunset;
    }

    public static (TimeOnly Sunrise, TimeOnly Sunset)? SunTimes(Place? place)
    {
        if (place is null)
            return null;

        return Sun.Times(DateOnly.FromDateTime(DateTime.Now), place.Latitude, place.Longitude,
            TimeZoneInfo.Local.GetUtcOffset(DateTime.Now));
    }

    /// <summary>Remembers the app in front, for the ignore list; backs the screen off
    /// while one on it is in front. Checked every second because apps launch and grab
    /// the front without the window telling us</summary>
    private void WatchForeground()
    {
        var app = _watch.ForegroundApp();

        if (app is not null && !IsUs(app))
        {
            _recentApps.Remove(app);
            _recentApps.Insert(0, app);
            if (_recentApps.Count > 20)
                _recentApps.RemoveAt(20);
        }

        // The settings window stealing the front isn't anyone's game to watch
        if (app is not null && IsUs(app))
            return;

        var pausedFor = Settings.PausesFor(app) ? app : null;
        if (pausedFor == PausedForApp)
            return;

        if (pausedFor is not null)
            Log.Write($"Paused while {pausedFor} is in front");

        PausedForApp = pausedFor;
        Tick();
    }

    private static bool IsUs(string app) =>
        app.Replace(" ", "").Equals("CircadianLight", StringComparison.OrdinalIgnoreCase);

    /// <summary>Names what would not yield, or how much it gave where it only gave part</summary>
    private void UpdateLimitNote(IReadOnlyList<DisplayResult> results)
    {
        var limited = results.Where(r => r.Strength < 0.99).ToList();

        var note = limited.Count != results.Count ||
                   limited.Select(r => Math.Round(r.Strength, 2)).Distinct().Count() != 1
            ? string.Join("; ", limited.Select(r => Describe(ShortName(r.Name), r.Strength)))
            : Describe(results.Count == 1 ? ShortName(results[0].Name) : $"All {results.Count} displays",
                limited[0].Strength);

        if (note.Length > 0)
            note += LimitHint;

        if (note == LimitNote || Preview.HasValue)
            return;

        // Logged once, when it changes, so the log says what the screen was showing
        if (note.Length > 0)
            Log.Write($"Limited at {Current.Kelvin:F0} K {Current.Brightness:P0}: {note}");

        LimitNote = note;
    }

    private void CheckNightMode()
    {
        if (_watch.OsNightModeOn() != true)
        {
            NightModeNote = "";
            return;
        }

        NightModeNote = "Windows Night Light is on as well, so the two stack. "
                      + "Turn it off in Settings › System › Display.";

        if (_nightModeWarned)
            return;

        _nightModeWarned = true;
        Log.Write("Windows Night Light is on");
        Toast.Show(NightModeNote, warn: true);
    }

    private static string Describe(string who, double strength) => strength == 0
        ? $"{who}: {Displays.Os} refused any change"
        : $"{who}: {strength:P0} of the change ({Displays.Os} limit)";

    /// <summary>Drops the connection in brackets: "DELL S2721QS (DisplayPort)" reads as
    /// "DELL S2721QS"</summary>
    private static string ShortName(string name)
    {
        var paren = name.IndexOf(" (", StringComparison.Ordinal);
        return (paren > 0 ? name[..paren] : name).Trim();
    }

    // Timed pauses

    public void Pause(TimeSpan length) => PauseUntil(DateTime.Now + length);

    public void PauseUntil(DateTime until)
    {
        Settings.PausedUntil = until;
        var when = until.Date == DateTime.Today ? $"{until:HH:mm}" : $"{until:HH:mm} {until:ddd}";
        if (Save($"Paused until {when}. Colours are back to normal."))
            Tick();
    }

    // Updates
    // Checked against the same update service the other tools use. Quiet when there's
    // nothing to say, and at most weekly.

    // CIRCADIANLIGHT_UPDATE_URL points the check elsewhere, e.g. at a server on this machine.
    private static readonly string LatestUrl = Environment.GetEnvironmentVariable("CIRCADIANLIGHT_UPDATE_URL")
        ?? "https://updates.example/api/software/latest?tool=circadian-light";

    private sealed record LatestRelease(string Version, string Page);

    public (string Version, string Page)? UpdateAvailable { get; private set; }

    private async Task CheckForUpdatesAsync()
    {
        if (!Settings.CheckForUpdates)
            return;

        if (Settings.LastUpdateCheck is { } last && DateTime.Now - last < TimeSpan.FromDays(7)
            && UpdateAvailable is null)
            return;

        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            http.DefaultRequestHeaders.UserAgent.ParseAdd("CircadianLight/" + ThisVersion.ToString(3));

            var latest = await http.GetFromJsonAsync<LatestRelease>(LatestUrl);
            Settings.LastUpdateCheck = DateTime.Now;
            SaveQuietly();

            if (latest is null || !Version.TryParse(latest.Version, out var now) || now <= ThisVersion)
                return;

            var wasUnknown = UpdateAvailable is null;
            UpdateAvailable = (latest.Version, latest.Page);
            Log.Write($"Version {latest.Version} is available");
            UpdateTray();

            if (wasUnknown)
                NudgeWindow.ShowCard($"Circadian Light {latest.Version} is out",
                    $"You have {ThisVersion.ToString(3)}. The download page has what's new.",
                    ("Download page", OpenUpdatePage), ("Later", null));
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException
            or System.Text.Json.JsonException or NotSupportedException)
        {
            // Quiet, but noted: a forever-failing check is otherwise invisible
            Log.Write("Update check failed: " + e.Message);
        }
    }

    private void OpenUpdatePage()
    {
        if (UpdateAvailable is not var (_, page))
            return;

        // Only a web page is opened: the address comes from the network
        if (!Uri.TryCreate(page, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp))
            return;

        try
        {
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }
        catch (Exception e)
        {
            Toast.Show("Couldn't open the browser: " + e.Message, warn: true);
        }
    }

    public void Resume()
    {
        Settings.PausedUntil = null;
        if (Save("Resumed: the screen is following your day again."))
            Tick();
    }

    private void TogglePause()
    {
        if (Paused)
            Resume();
        else
            Pause(TimeSpan.FromHours(1));
    }

    public string? HotkeyKeys { get; private set; }

    /// <summary>Registered, or dropped, to follow the setting. The old one is released
    /// first, since a second registration of the same keys fails</summary>
    public void ApplyHotkey()
    {
        _hotkey?.Dispose();
        _hotkey = null;
        HotkeyKeys = null;

        if (!Settings.PauseHotkey || !OperatingSystem.IsWindows())
            return;

        var hotkey = new WindowsHotkey(() =>
            Dispatcher.UIThread.Post(TogglePause));

        if (hotkey.Registered)
        {
            _hotkey = hotkey;
            HotkeyKeys = "Ctrl+Alt+P";
        }
        else
        {
            Log.Write("Ctrl+Alt+P is taken by another app; no pause hotkey");
        }
    }

    public bool Save(string confirmation)
    {
        try
        {
            Settings.Save(AppPaths.SettingsFile);
            Toast.Show(confirmation, warn: false);
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Log.Write("Save failed: " + e.Message);
            Toast.Show("Couldn't save settings: " + e.Message, warn: true);
            return false;
        }
    }

    /// <summary>Take new settings wholesale, e.g. from an import</summary>
    public void ReplaceSettings(Settings settings) => Settings = settings;

    private void SaveQuietly()
    {
        try
        {
            Settings.Save(AppPaths.SettingsFile);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Log.Write("Save failed: " + e.Message);
        }
    }

    public void ShowSettings()
    {
        if (_window is { } open)
        {
            open.Activate();
            return;
        }

        _window = new SettingsWindow(this);
        _window.Closed += (_, _) =>
        {
            _window = null;
            Preview = null;
            Tick();
        };
        _window.Show();
        _window.Activate();
    }

    public void Breathe() => BreathingWindow.Show();

    /// <summary>The open settings window, for headless shots and anything watching it</summary>
    public SettingsWindow? SettingsWindowForShots => _window;

    public void Exit()
    {
        _timer.Stop();
        _watchTimer.Stop();
        _hotkey?.Dispose();
        _displays.Restore();
        Log.Write("Exited; colours restored");
        _tray.IsVisible = false;

        if (Application.Current!.ApplicationLifetime
            is IClassicDesktopStyleApplicationLifetime lifetime)
            lifetime.Shutdown();
    }

    public string StatusText => Paused
        ? Settings.PausedUntil!.Value.Date == DateTime.Today
            ? $"Paused until {Settings.PausedUntil:HH:mm}"
            : $"Paused until {Settings.PausedUntil:ddd HH:mm}"
        : PausedForApp is null
            ? $"Now {Current.Kelvin:F0} K · {Current.Brightness:P0} brightness"
            : "Paused while " + PausedForApp + " is in front";

    private void UpdateTray()
    {
        var off = (Paused || PausedForApp is not null) && Preview is null;
        _tray.Icon = DrawIcon(off ? null : Current);
        _tray.ToolTipText = "Circadian Light\n" + StatusText
            + (LimitNote.Length > 0 ? "\n" + LimitNote : "");

        // The icon and tooltip change every tick (slowly, and only when the visible
        // colour does); the menu is rebuilt only when something in it would actually
        // read differently, since replacing it puts it away
        var next = Curve.NextWake(Settings.Schedule, DateTime.Now);
        var key = StatusText + Paused + LimitNote + HotkeyKeys + next + UpdateAvailable;
        if (key == _menuKey)
            return;
        _menuKey = key;

        var menu = new NativeMenu();

        var status = new NativeMenuItem(StatusText) { IsEnabled = false };
        menu.Items.Add(status);

        if (LimitNote.Length > 0)
        {
            var note = new NativeMenuItem(LimitNote) { IsEnabled = false };
            menu.Items.Add(note);
        }

        menu.Items.Add(new NativeMenuItemSeparator());

        var hotkeyCaption = HotkeyKeys is null ? "" : "   (" + HotkeyKeys + ")";

        var pause = Paused
            ? new NativeMenuItem("Resume now" + hotkeyCaption)
            : new NativeMenuItem("Pause for 1 hour" + hotkeyCaption);
        pause.Click += (_, _) => TogglePause();
        menu.Items.Add(pause);

        if (!Paused || Settings.PausedUntil!.Value < next)
        {
            var untilMorning = new NativeMenuItem($"Pause until morning ({next:HH:mm})");
            untilMorning.Click += (_, _) => PauseUntil(Curve.NextWake(Settings.Schedule, DateTime.Now));
            menu.Items.Add(untilMorning);
        }

        var breathe = new NativeMenuItem("Breathe for a minute");
        breathe.Click += (_, _) => Breathe();
        menu.Items.Add(breathe);

        var settings = new NativeMenuItem("Settings…");
        settings.Click += (_, _) => ShowSettings();
        menu.Items.Add(settings);

        if (UpdateAvailable is var (version, _))
        {
            var update = new NativeMenuItem("Version " + version + " is out: download page…");
            update.Click += (_, _) => OpenUpdatePage();
            menu.Items.Add(update);
        }

        menu.Items.Add(new NativeMenuItemSeparator());

        var exit = new NativeMenuItem(OperatingSystem.IsMacOS()
            ? "Quit (restores normal colours)" : "Exit (restores normal colours)");
        exit.Click += (_, _) => Exit();
        menu.Items.Add(exit);

        _tray.Menu = menu;
    }

    /// <summary>A little sun in the current white point, grey when paused</summary>
    private static WindowIcon DrawIcon(Target? target)
    {
        const double size = 32;
        const double render = 96;

        using var bitmap = new RenderTargetBitmap(new PixelSize((int)size, (int)size),
            new Vector(render, render));

        using (var dc = bitmap.CreateDrawingContext())
        {
            var fill = target is { } t
                ? Color.FromRgb(
                    (byte)(255 * t.WhitePoint.R),
                    (byte)(255 * t.WhitePoint.G),
                    (byte)(255 * t.WhitePoint.B))
                : Color.FromRgb(150, 150, 150);

            dc.DrawEllipse(new SolidColorBrush(fill), new Pen(
                new SolidColorBrush(Color.FromRgb(60, 60, 60)), 2.5), new Point(16, 16), 13, 13);
        }

        return new WindowIcon(bitmap);
    }
}
