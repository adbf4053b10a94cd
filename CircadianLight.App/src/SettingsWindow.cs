/*
 * Builds a fixed-width settings window for the app's controller: five tabs of controls, a 24-hour
 * colour strip, and status lines, Preview and Save buttons. The constructor creates every control,
 * then runs the tab builders, which wire events and fill the reminder dictionaries and slider
 * arrays, and only then loads the current settings into them. Each edit calls Redraw, which runs
 * Draft to validate the form into a Schedule, enables or disables the buttons, and repaints the
 * strip. Save turns the form into a new Settings for the controller. Preview steps a timer through
 * a simulated day. The _settingProfile flag stops the profile box and the colour sliders from
 * setting each other off in a loop.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CircadianLight.Core;

namespace CircadianLight.App;

/// <summary>
/// Settings as a small window with one tab per concern. Opens centred.
/// </summary>
internal sealed class SettingsWindow : Window
{
    /// <summary>
    /// Shared by _problem and _warning, the two lines that show errors.
    /// </summary>
    private static readonly IBrush Red = new SolidColorBrush(Color.Parse("#B3261E"));
    /// <summary>
    /// Indexed like _kelvin, _bright and their labels: 0 day, 1 evening, 2 wind-down, 3 night, the
    /// same order that Colours and SetColours map to schedule fields.
    /// </summary>
    private static readonly string[] PhaseNames = [ "Day", "Evening", "Wind-down", "Night" ];
    /// <summary>
    /// 480 px across 96 quarter-hour cells gives 5 px per 15 minutes.
    /// </summary>
    private const double StripWidth = 480;
    private const double StripHeight = 36;
    private const double LabelWidth = 130;
    /// <summary>
    /// NoPlace and CustomPlace are plain strings in the _place list beside Place objects.
    /// "SelectedItem as Place" is null for both, so picking NoPlace saves no place.
    /// </summary>
    private const string NoPlace = "None (evening 4 h before bed)";
    private const string CustomPlace = "Custom coordinates";
    private readonly Controller _app;

    // Your day.
    private readonly TextBox _wake, _bed, _lat, _lon;
    private readonly ComboBox _place;
    private readonly StackPanel _customRow;
    private readonly TextBlock _sunText;
    private readonly CheckBox _weekend;
    private readonly TextBox _weekendWake, _weekendBed;
    private readonly CheckBox _shift;
    private readonly TextBox _shiftWake, _shiftBed;
    private readonly ComboBox _shiftStep;
    private readonly TextBlock _shiftText;
    private readonly Canvas _strip;

    // Colours.
    private readonly ComboBox _profile;
    private readonly TextBlock _profileText;
    private readonly Slider[] _kelvin;
    private readonly Slider[] _bright;
    private readonly TextBlock[] _kelvinLabel;
    private readonly TextBlock[] _brightLabel;
    /// <summary>
    /// True while code, not the user, sets the sliders or the profile box. ColoursEdited then only
    /// relabels, and the profile SelectionChanged handler does nothing.
    /// </summary>
    private bool _settingProfile;

    // Apps.
    private readonly TextBox _apps;
    private readonly ComboBox _recent;

    // Reminders.
    private readonly Dictionary<NudgeKind, (CheckBox on, ComboBox every)> _interval = new();
    /// <summary>
    /// Minutes offered per reminder kind. When nothing is selected, Interval falls back to the
    /// default NudgeSettings interval.
    /// </summary>
    private static readonly Dictionary<NudgeKind, int[]> IntervalChoices = new()
    {
        [NudgeKind.EyeFocus] = [ 10, 15, 20, 30 ],
        [NudgeKind.Breathe] = [ 30, 60, 90, 120 ],
        [NudgeKind.Walk] = [ 30, 45, 60, 90, 120 ],
        [NudgeKind.Water] = [ 30, 45, 60, 90, 120 ],
        [NudgeKind.Posture] = [ 30, 45, 60, 90 ],
        [NudgeKind.Gratitude] = [ 20, 30, 60, 120 ],
    };
    private readonly Dictionary<NudgeKind, CheckBox> _daily = new();
    /// <summary>
    /// Seconds an eye-focus break lasts. Save uses 5 when nothing is selected.
    /// </summary>
    private readonly ComboBox _eyeSeconds;
    private readonly CheckBox _startAtLogin, _hotkey, _updates;

    private readonly TextBlock _problem, _status, _warning;
    private readonly Button _preview, _save;
    /// <summary>
    /// Non-null exactly while a preview runs. Redraw, UpdateStatus and TogglePreview all read it as
    /// the preview state.
    /// </summary>
    private DispatcherTimer? _previewTimer;

    /// <summary>
    /// Reads the wake, bed, place, weekend and new-times controls and the colour sliders into a
    /// copy of the saved schedule. It returns null at the first bad field, with the message put
    /// into _problem by Bad. Its only other effect is clearing _problem on success, so Redraw, Save
    /// and TogglePreview can all call it freely.
    /// </summary>
    private Schedule? Draft()
    {
        // TryTime accepts "6:30", "06:30" and "6.30", but not "630".
        if (!TryTime(_wake.Text, out TimeOnly wake)) return Bad("Wake time isn't a time. Use 24-hour HH:mm, e.g. 06:30.");
        if (!TryTime(_bed.Text, out TimeOnly bed)) return Bad("Bedtime isn't a time. Use 24-hour HH:mm, e.g. 22:30.");

        Place? place = _place.SelectedItem as Place;
        if (Equals(_place.SelectedItem, CustomPlace))
        {
            if (!TryCoordinate(_lat.Text, 90, out double lat)) return Bad("Latitude must be a number from -90 to 90 (south is negative).");
            if (!TryCoordinate(_lon.Text, 180, out double lon)) return Bad("Longitude must be a number from -180 to 180 (west is negative).");
            // Rounded to two places, e.g. -37.8136 becomes -37.81.
            place = new Place("Custom", Math.Round(lat, 2), Math.Round(lon, 2));
        }

        TimeOnly? weekendWake = null;
        TimeOnly? weekendBed = null;
        if (_weekend.IsChecked == true)
        {
            if (!TryTime(_weekendWake.Text, out TimeOnly ww)) return Bad("Weekend wake time isn't a time. Use 24-hour HH:mm.");
            if (!TryTime(_weekendBed.Text, out TimeOnly wb)) return Bad("Weekend bedtime isn't a time. Use 24-hour HH:mm.");
            // A weekend time equal to the weekday time is stored as null. With both equal, Load
            // will show the Weekends box unticked next time.
            weekendWake = ww == wake ? null : ww;
            weekendBed = wb == bed ? null : wb;
        }

        MovePlan? move = null;
        if (_shift.IsChecked == true)
        {
            if (!TryTime(_shiftWake.Text, out TimeOnly newWake)) return Bad("New wake time isn't a time. Use 24-hour HH:mm.");
            if (!TryTime(_shiftBed.Text, out TimeOnly newBed)) return Bad("New bedtime isn't a time. Use 24-hour HH:mm.");
            // 60 minutes a day when no step is chosen.
            int per = (_shiftStep.SelectedItem as int?) ?? 60;

            var current = _app.Settings.Schedule.Move;
            // An unchanged plan keeps its original start date and start times, so saving again
            // doesn't restart the shift from today.
            if (current is not null && current.ToWake == newWake && current.ToBed == newBed && current.MinutesPerDay == per)
            {
                move = current; // already shifting to these times; keep going.
            }
            else
            {
                // Start from where the screen is showing you today, so the shift
                // continues from that point and no date is picked.
                var today = DateOnly.FromDateTime(DateTime.Now);
                // Today's times come from the saved schedule with the plan removed and the typed
                // wake and bed put in. The weekend times here are the saved ones, not this form's
                // weekend boxes.
                var (fromWake, fromBed) = (_app.Settings.Schedule with { Move = null, Wake = wake, Bed = bed }).TimesOn(today);
                if (fromWake == newWake && fromBed == newBed) return Bad("The new times are the same as today's.");
                move = new MovePlan(today, fromWake, fromBed, newWake, newBed, per);
            }
        }

        // Every field the form doesn't edit is carried over from the saved schedule.
        Schedule schedule = Colours(_app.Settings.Schedule with { Wake = wake, Bed = bed, Place = place, WeekendWake = weekendWake, WeekendBed = weekendBed, Move = move });
        // The profile name follows from the colours alone: a matching built-in profile's name, or
        // "Custom".
        schedule = schedule with { Profile = Profile.Matching(schedule)?.Name ?? "Custom" };

        // A last check over the whole schedule. Its message is shown the same way as a field
        // error.
        string? problem = schedule.Problem();
        if (problem is not null) return Bad(problem);
        _problem.Text = "";
        return schedule;
    }

    /// <summary>
    /// Controls are created before the tabs, because the tab builders attach handlers to them and
    /// Load writes into them.
    /// </summary>
    public SettingsWindow(Controller app)
    {
        _app = app;
        Title = "Circadian Light settings";
        Icon = new WindowIcon(Avalonia.Platform.AssetLoader.Open(new Uri("avares://CircadianLight/Assets/icon.ico")));
        Width = 544;
        // The width is fixed and the height follows the content. Every tab panel is 400 high, so
        // switching tabs doesn't resize the window.
        SizeToContent = SizeToContent.Height;
        CanResize = false;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;

        _wake = new TextBox { Width = 80 };
        _bed = new TextBox { Width = 80 };
        _place = new ComboBox { Width = 300 };
        _lat = new TextBox { Width = 90, PlaceholderText = "-37.81" };
        _lon = new TextBox { Width = 90, PlaceholderText = "144.96" };
        _sunText = new TextBlock { Opacity = 0.7 };
        _weekend = new CheckBox { MinWidth = 0 };
        _weekendWake = new TextBox { Width = 80 };
        _weekendBed = new TextBox { Width = 80 };
        _shift = new CheckBox { Content = "Move gradually to new times" };
        _shiftWake = new TextBox { Width = 80 };
        _shiftBed = new TextBox { Width = 80 };
        _shiftStep = new ComboBox { ItemsSource = new[] { 30, 60, 90 }, Width = 80 };
        _shiftText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        // 54 high: the 36 px strip plus room for the hour labels drawn below it.
        _strip = new Canvas { Width = StripWidth, Height = 54 };
        _profile = new ComboBox { Width = 200 };
        _profileText = new TextBlock { Opacity = 0.7, TextWrapping = TextWrapping.Wrap };
        // Sized for the four phases. The sliders and labels themselves are created in ColoursTab.
        _kelvin = new Slider[4]; _bright = new Slider[4];
        _kelvinLabel = new TextBlock[4]; _brightLabel = new TextBlock[4];
        _apps = new TextBox { AcceptsReturn = true, Height = 140, TextWrapping = TextWrapping.NoWrap };
        _recent = new ComboBox { Width = 260, PlaceholderText = "Apps you've used recently" };
        _eyeSeconds = new ComboBox { ItemsSource = new[] { 3, 5, 10, 20 }, Width = 70 };
        _startAtLogin = new CheckBox();
        _hotkey = new CheckBox();
        _updates = new CheckBox { Content = "Check for new versions once a week" };
        _problem = new TextBlock { Foreground = Red, TextWrapping = TextWrapping.Wrap };
        _status = new TextBlock { TextWrapping = TextWrapping.Wrap, Opacity = 0.75 };
        _warning = new TextBlock { Foreground = Red, TextWrapping = TextWrapping.Wrap };
        _preview = new Button { Content = "Preview my day" };
        _save = new Button { Content = "Save" }; _save.Classes.Add("accent");

        _customRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        // An empty label-width cell, so latitude and longitude line up under the input column.
        _customRow.Children.Add(Spacer());
        _customRow.Children.Add(new TextBlock { Text = "Latitude", VerticalAlignment = VerticalAlignment.Center });
        _customRow.Children.Add(_lat);
        _customRow.Children.Add(new TextBlock { Text = "Longitude", VerticalAlignment = VerticalAlignment.Center });
        _customRow.Children.Add(_lon);

        var root = new StackPanel { Margin = new Thickness(24, 20), Spacing = 12 };
        root.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal, Spacing = 12,
            Children =
            {
                new Image
                {
                    Source = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://CircadianLight/Assets/icon.png"))),
                    Width = 40, Height = 40,
                },
                new StackPanel
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    Children = { new TextBlock { Text = "Circadian Light", FontSize = 20, FontWeight = FontWeight.SemiBold }, new TextBlock { Text = "Screen colour that follows your day", Opacity = 0.7 } },
                },
            },
        });
        // The tab builders run here. They fill _interval and _daily and create the sliders, and
        // everything below depends on that.
        var tabs = new TabControl { ItemsSource = new object[]
        {
            new TabItem { Header = "Your day", Content = DayTab() },
            new TabItem { Header = "Colours", Content = ColoursTab() },
            new TabItem { Header = "Apps", Content = AppsTab() },
            new TabItem { Header = "Reminders", Content = RemindersTab() },
            new TabItem { Header = "New times", Content = ShiftTab() },
        } };
        Tabs = tabs;
        root.Children.Add(tabs);
        root.Children.Add(_strip);
        root.Children.Add(_problem);
        root.Children.Add(_warning);
        root.Children.Add(_status);
        root.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right,
            Children = { _preview, _save },
        });
        Content = root;

        // Must come after the tabs, since it loops over _interval and _daily. Each text it sets
        // fires a Redraw on half-loaded fields; the Redraw below settles the final state.
        Load(app.Settings);
        _save.Click += (_, _) => Save();
        _preview.Click += (_, _) => TogglePreview();
        // Removed again on Closed, so the controller's event no longer holds or updates this
        // window once it is closed.
        app.Changed += UpdateStatus;
        Closed += (_, _) =>
        {
            app.Changed -= UpdateStatus;
            // Stops the timer so it doesn't keep ticking after the window has gone.
            _previewTimer?.Stop();
        };

        Redraw();
        UpdateStatus();
    }

    public TabControl Tabs { get; }

    /// <summary>Every control from <paramref name="settings"/>: the reverse of what Draft and Save read.</summary>
    private void Load(Settings settings)
    {
        Schedule s = settings.Schedule;
        _wake.Text = $"{s.Wake:HH:mm}";
        _bed.Text = $"{s.Bed:HH:mm}";
        // A place counts as custom when it is set but isn't one of the listed cities.
        bool custom = s.Place is not null && !Place.Cities.Contains(s.Place);
        _place.SelectedItem = s.Place is null ? NoPlace : custom ? CustomPlace : s.Place;
        // Written with invariant culture, so the decimal point reads back through TryCoordinate.
        _lat.Text = custom ? s.Place!.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) : "";
        _lon.Text = custom ? s.Place!.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) : "";
        _customRow.IsVisible = custom;

        _weekend.IsChecked = s.WeekendWake is not null || s.WeekendBed is not null;
        // With no weekend override, the weekend boxes show the weekday times as a starting point.
        _weekendWake.Text = $"{s.WeekendWake ?? s.Wake:HH:mm}";
        _weekendBed.Text = $"{s.WeekendBed ?? s.Bed:HH:mm}";
        _weekendWake.IsEnabled = _weekendBed.IsEnabled = _weekend.IsChecked == true;

        _shift.IsChecked = s.Move is not null;
        _shiftWake.Text = $"{s.Move?.ToWake ?? s.Wake:HH:mm}";
        _shiftBed.Text = $"{s.Move?.ToBed ?? s.Bed:HH:mm}";
        // Boxed int, so it can match the int items in the list.
        _shiftStep.SelectedItem = s.Move?.MinutesPerDay ?? 60;
        _shiftStep.IsEnabled = _shiftBed.IsEnabled = _shiftWake.IsEnabled = _shift.IsChecked == true;

        SetColours(s);
        _apps.Text = string.Join("\n", settings.PauseForApps);

        foreach (var (kind, (on, every)) in _interval)
        {
            // The ! relies on Interval returning a reminder for each kind, and every key here
            // comes from NudgeSettings.IntervalKinds.
            Reminder reminder = settings.Nudges.Interval(kind)!;
            on.IsChecked = reminder.On;
            every.SelectedItem = reminder.Minutes;
            every.IsEnabled = reminder.On;
        }
        foreach (var (kind, box) in _daily) box.IsChecked = settings.Nudges.Daily(kind);
        _eyeSeconds.SelectedItem = settings.Nudges.EyeFocusSeconds;
        _eyeSeconds.IsEnabled = settings.Nudges.EyeFocus.On;

        // Read from the platform's login setting, not from the saved Settings.
        _startAtLogin.IsChecked = _app.Watch.StartsAtLogin;
        _hotkey.IsChecked = settings.PauseHotkey;
        _updates.IsChecked = settings.CheckForUpdates;
    }

    private Control DayTab()
    {
        // NoPlace first, then the cities, then CustomPlace.
        _place.ItemsSource = new object[] { NoPlace }.Concat(Place.Cities).Append(CustomPlace).ToList();

        // Every field edit redraws, which also revalidates and updates the Save button.
        _wake.TextChanged += (_, _) => Redraw();
        _bed.TextChanged += (_, _) => Redraw();
        _lat.TextChanged += (_, _) => Redraw();
        _lon.TextChanged += (_, _) => Redraw();
        _place.SelectionChanged += (_, _) => { _customRow.IsVisible = Equals(_place.SelectedItem, CustomPlace); Redraw(); };
        _weekendWake.TextChanged += (_, _) => Redraw();
        _weekendBed.TextChanged += (_, _) => Redraw();
        _weekend.IsCheckedChanged += (_, _) =>
        {
            _weekendWake.IsEnabled = _weekendBed.IsEnabled = _weekend.IsChecked == true;
            Redraw();
        };

        var weekendsRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        weekendsRow.Children.Add(new TextBlock { Text = "Weekends", Width = LabelWidth, VerticalAlignment = VerticalAlignment.Center });
        weekendsRow.Children.Add(_weekend);
        weekendsRow.Children.Add(Hint("wake"));
        weekendsRow.Children.Add(_weekendWake);
        weekendsRow.Children.Add(Hint("bed"));
        weekendsRow.Children.Add(_weekendBed);

        return Panel(
            Row("Wake time", _wake, Hint("24-hour, e.g. 06:30")),
            Row("Bedtime", _bed, Hint("e.g. 22:30 or 00:30")),
            weekendsRow,
            Hint("Tick for different weekend times: the wake time is for Saturday and Sunday mornings, the bedtime for Friday and Saturday nights."),
            Row("Nearest city", _place),
            _customRow,
            Row("", _sunText),
            Hint("With a city, evening starts at sunset on short winter days (up to 6 hours before bed)."));
    }

    private Control ColoursTab()
    {
        // Built-in profile names plus "Custom". Picking "Custom" matches no profile, so the
        // sliders stay as they are.
        _profile.ItemsSource = Profile.BuiltIn.Select(p => p.Name).Append("Custom").ToList();
        _profile.SelectionChanged += (_, _) =>
        {
            if (_settingProfile) return;
            Profile? chosen = Profile.BuiltIn.FirstOrDefault(x => x.Name == _profile.SelectedItem as string);
            // Applying to a fresh Schedule is enough, because SetColours reads only the eight
            // colour fields.
            if (chosen is not null) SetColours(chosen.ApplyTo(new Schedule()));
            Redraw();
        };

        // Columns: phase name, colour slider, kelvin label, brightness slider, percent label.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("100,*,64,*,48"),
            RowSpacing = 6,
            ColumnSpacing = 8,
        };
        // Headers sit in row 0 and the sliders in rows 1 to 4, i.e. i + 1.
        grid.Children.Add(Cell(Hint("Colour"), 0, 1));
        grid.Children.Add(Cell(Hint("Brightness"), 0, 3));
        for (int i = 0; i < 4; i++)
        {
            grid.RowDefinitions.Add(new(GridLength.Auto));
            _kelvin[i] = new Slider { Minimum = Kelvin.Min, Maximum = Kelvin.Max, TickFrequency = 100, IsSnapToTickEnabled = true };
            // Brightness in whole percent, 30 to 100 in steps of 5. Colours stores it as a
            // fraction.
            _bright[i] = new Slider { Minimum = 30, Maximum = 100, TickFrequency = 5, IsSnapToTickEnabled = true };
            _kelvinLabel[i] = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            _brightLabel[i] = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            _kelvin[i].ValueChanged += (_, _) => ColoursEdited();
            _bright[i].ValueChanged += (_, _) => ColoursEdited();
            grid.Children.Add(Cell(new TextBlock { Text = PhaseNames[i], VerticalAlignment = VerticalAlignment.Center }, i + 1, 0));
            grid.Children.Add(Cell(_kelvin[i], i + 1, 1));
            grid.Children.Add(Cell(_kelvinLabel[i], i + 1, 2));
            grid.Children.Add(Cell(_bright[i], i + 1, 3));
            grid.Children.Add(Cell(_brightLabel[i], i + 1, 4));
        }
        // Header row above the sliders.
        grid.RowDefinitions.Insert(0, new(GridLength.Auto));

        return Panel(
            Row("Profile", _profile),
            _profileText,
            grid,
            Hint("Lower kelvins are warmer: 6500 K is daylight, 2700 K a warm bulb, 1900 K candlelight."));
    }

    private Control AppsTab()
    {
        var add = new Button { Content = "Add" };
        add.Click += (_, _) =>
        {
            // Skips an app already listed, ignoring case, e.g. "Photos" when "photos" is there.
            if (_recent.SelectedItem is not string app) return;
            var lines = AppLines();
            if (!lines.Contains(app, StringComparer.OrdinalIgnoreCase))
                _apps.Text = string.Join("\n", lines.Append(app));
        };
        // Refreshed each time the list opens.
        _recent.DropDownOpened += (_, _) => _recent.ItemsSource = _app.RecentApps.ToList();

        _startAtLogin.Content = OperatingSystem.IsMacOS() ? "Start Circadian Light when I log in" : "Start Circadian Light with Windows";

        _hotkey.Content = "Ctrl+Alt+P pauses for an hour, and resumes";
        // Hidden on other systems, but its value is still saved.
        _hotkey.IsVisible = OperatingSystem.IsWindows();

        return Panel(
            Body("Colours go back to normal while one of these apps is in front, for photo, video and print work. One per line; part of the app's name is enough."),
            _apps,
            new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { _recent, add } },
            new Separator(),
            _startAtLogin,
            _hotkey,
            _updates);
    }

    private Control RemindersTab()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("170,Auto,Auto,Auto,Auto,Auto"),
            RowSpacing = 0,
            ColumnSpacing = 8,
        };

        int row = 0;
        // One row per interval kind. Eye focus alone gets two extra columns for the seconds
        // choice.
        foreach (NudgeKind kind in NudgeSettings.IntervalKinds)
        {
            grid.RowDefinitions.Add(new(GridLength.Auto));
            var on = new CheckBox { Content = NudgeWindow.Name(kind) };
            var every = new ComboBox { ItemsSource = IntervalChoices[kind], Width = 76 };
            // Each interval box is usable only while its reminder is ticked.
            on.IsCheckedChanged += (_, _) => every.IsEnabled = on.IsChecked == true;
            _interval[kind] = (on, every);

            grid.Children.Add(Cell(on, row, 0));
            grid.Children.Add(Cell(Hint("every"), row, 1));
            grid.Children.Add(Cell(every, row, 2));
            grid.Children.Add(Cell(Hint("min"), row, 3));
            if (kind == NudgeKind.EyeFocus)
            {
                grid.Children.Add(Cell(Hint("for"), row, 4));
                grid.Children.Add(Cell(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Children = { _eyeSeconds, Hint("s") } }, row, 5));
            }
            row++;
        }

        var eyeOn = _interval[NudgeKind.EyeFocus].on;
        // A second handler on the eye-focus checkbox that enables or disables the seconds box too.
        eyeOn.IsCheckedChanged += (_, _) => _eyeSeconds.IsEnabled = eyeOn.IsChecked == true;

        var daily = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*"), RowDefinitions = new RowDefinitions("Auto,Auto"), RowSpacing = 2 };
        int i = 0;
        foreach (NudgeKind kind in NudgeSettings.DailyKinds)
        {
            var box = new CheckBox { Content = NudgeWindow.Name(kind) };
            _daily[kind] = box;
            // Fills two columns row by row: index 0 goes to (0,0), 1 to (0,1), 2 to (1,0) and 3 to
            // (1,1).
            daily.Children.Add(Cell(box, i / 2, i % 2)); // two rows, two columns
            i++;
        }

        return Panel(
            Hint("Through the day, counting time at the computer. Five minutes away counts as an eye, walk and posture break."),
            grid,
            Hint("Once a day: daylight 15 min after waking, first coffee 2 h after, last coffee 8 h before bed, wind-down 90 min before bed."),
            daily,
            Hint("Reminders wait during full-screen or paused apps, and stop at bedtime."));
    }

    /// <summary>One interval reminder from its checkbox and interval; the default interval when none is chosen.</summary>
    private Reminder Interval(NudgeKind kind)
    {
        var (on, every) = _interval[kind];
        // When no interval is selected, this uses the default minutes from a new NudgeSettings.
        return new(on.IsChecked == true, (every.SelectedItem as int? ) ?? new NudgeSettings().Interval(kind).Minutes);
    }

    private Control ShiftTab()
    {
        _shiftWake.TextChanged += (_, _) => Redraw();
        _shiftBed.TextChanged += (_, _) => Redraw();
        _shiftStep.SelectionChanged += (_, _) => Redraw();
        _shift.IsCheckedChanged += (_, _) =>
        {
            _shiftStep.IsEnabled = _shiftBed.IsEnabled = _shiftWake.IsEnabled = _shift.IsChecked == true;
            Redraw();
        };

        return Panel(
            Body("Starting a new shift pattern, or travelling to another time zone? Your body clock adjusts best an hour or so a day. Set the times you're moving to, and each day the screen's day moves that much closer."),
            _shift,
            Row("New wake time", _shiftWake),
            Row("New bedtime", _shiftBed),
            Row("Move by", _shiftStep, Hint("minutes a day")),
            _shiftText,
            Hint("Weekend times are set aside while this runs. When the new times are reached they become your usual times. For travel, start a few days before you go; the computer's clock takes care of the time zone itself."));
    }

    private static StackPanel Panel(params Control[] children)
    {
        // The fixed height keeps every tab the same size.
        var panel = new StackPanel { Spacing = 10, Margin = new Thickness(0, 12, 0, 0), Height = 400 };
        panel.Children.AddRange(children);
        return panel;
    }

    private static StackPanel Row(string label, Control input, Control? after = null)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        row.Children.Add(new TextBlock { Text = label, Width = LabelWidth, VerticalAlignment = VerticalAlignment.Center });
        row.Children.Add(input);
        if (after is not null) row.Children.Add(after);
        return row;
    }

    private static Control Spacer() => new Border { Width = LabelWidth };

    private static TextBlock Hint(string text) => new()
    {
        Text = text,
        Opacity = 0.6,
        VerticalAlignment = VerticalAlignment.Center,
        TextWrapping = TextWrapping.Wrap,
    };

    private static TextBlock Body(string text) => new() { Text = text, TextWrapping = TextWrapping.Wrap };

    private static Control Cell(Control c, int row, int column)
    {
        Grid.SetRow(c, row);
        Grid.SetColumn(c, column);
        return c;
    }

    /// <summary>Set the colour sliders from a colour set, without it counting as a custom edit.</summary>
    private void SetColours(Schedule s)
    {
        // The flag makes each slider's ColoursEdited only relabel. The single call at the end then
        // finds the matching profile once.
        _settingProfile = true;
        double[] kelvins = [ s.DayKelvin, s.EveningKelvin, s.WindDownKelvin, s.NightKelvin ];
        double[] brights = [ s.DayBrightness, s.EveningBrightness, s.WindDownBrightness, s.NightBrightness ];
        // Brightness fractions become whole percent, e.g. 0.85 becomes 85.
        for (int i = 0; i < 4; i++) { _kelvin[i].Value = kelvins[i]; _bright[i].Value = Math.Round(brights[i] * 100); }
        _settingProfile = false;
        ColoursEdited();
    }

    /// <summary>The colour sliders changed, by you or by a profile: relabel, and show which profile matches.</summary>
    private void ColoursEdited()
    {
        for (int i = 0; i < 4; i++)
        {
            // Slider events can fire before all four labels exist.
            if (_kelvinLabel[i] is null) return; // The tab hasn't been built yet.
            _kelvinLabel[i].Text = $"{_kelvin[i].Value:F0} K";
            _brightLabel[i].Text = $"{_bright[i].Value:F0}%";
        }
        if (_settingProfile) return;

        // Matched against a default schedule that carries only the slider colours, so wake, bed
        // and place play no part.
        Profile? matching = Profile.Matching(Colours(new Schedule()));
        // Selecting the match from code must not trigger the handler that applies a profile.
        _settingProfile = true;
        _profile.SelectedItem = matching?.Name ?? "Custom";
        _settingProfile = false;
        _profileText.Text = matching?.Description ?? "Your own colours.";
        Redraw();
    }

    /// <summary>The colour sliders' four settings, onto a schedule.</summary>
    private Schedule Colours(Schedule s) => s with
    {
        DayKelvin = (int)_kelvin[0].Value,
        EveningKelvin = (int)_kelvin[1].Value,
        WindDownKelvin = (int)_kelvin[2].Value,
        NightKelvin = (int)_kelvin[3].Value,
        DayBrightness = _bright[0].Value / 100,
        EveningBrightness = _bright[1].Value / 100,
        WindDownBrightness = _bright[2].Value / 100,
        NightBrightness = _bright[3].Value / 100,
    };

    /// <summary>
    /// Trimming also removes a trailing "\r" from Windows line breaks, and blank lines are dropped.
    /// </summary>
    private List<string> AppLines() => (_apps.Text ?? "").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();

    /// <summary>
    /// Returns null so callers can write "return Bad(...)" from Draft.
    /// </summary>
    private Schedule? Bad(string why)
    {
        _problem.Text = why;
        return null;
    }

    private static bool TryTime(string? text, out TimeOnly time) =>
        TimeOnly.TryParseExact(text?.Trim().Replace('.', ':'), ["H:mm", "HH:mm"], System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out time);

    private static bool TryCoordinate(string? text, double limit, out double value) =>
        double.TryParse(text?.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) && Math.Abs(value) <= limit;

    private void Redraw()
    {
        // Draft reads all four colour sliders, so this waits until ColoursTab has created them.
        if (_kelvinLabel[3] is null) return; // The tab hasn't been built yet.
        Schedule? schedule = Draft();
        _save.IsEnabled = schedule is not null;
        // Stays enabled during a preview even when the form is invalid, so the preview can still
        // be stopped.
        _preview.IsEnabled = schedule is not null || _previewTimer is not null;

        _strip.Children.Clear();
        // An invalid form leaves the strip empty.
        if (schedule is null) { _sunText.Text = ""; return; }
        var sun = Controller.SunTimes(schedule.Place);
        _sunText.Text = schedule.Place is null ? "" : sun is { } s ? $"Today: sunrise {s.Sunrise:HH:mm}, sunset {s.Sunset:HH:mm}" : "No sunrise or sunset there today.";

        var sunset = sun?.Sunset;
        var today = DateOnly.FromDateTime(DateTime.Now);
        if (schedule.Move is { } mp)
        {
            (var curW, var curB) = mp.TimesOn(today);
            // E.g. a finish date of tomorrow gives 1, shown as "1 more day". Zero or less shows
            // "New times reached today."
            int left = mp.FinishDate.DayNumber - today.DayNumber;
            _shiftText.Text = $"Today: wake {curW:HH:mm}, bed {curB:HH:mm}. " +
                              (left > 0 ? $"On {mp.ToWake:HH:mm} / {mp.ToBed:HH:mm} from {mp.FinishDate:ddd dd/MM/yyyy} ({left} more day{(left == 1 ? "" : "s")})." : "New times reached today.");
        }
        else
        {
            _shiftText.Text = "";
        }
        double cell = StripWidth / 96.0;
        for (int i = 0; i < 96; i++)
        {
            // Samples each quarter-hour at its middle: cell 0 is 00:07:30 and cell 95 is 23:52:30.
            DateTime at = DateTime.Today.AddMinutes(i * 15 + 7.5);
            Target t = Curve.At(schedule, at, sunset);
            WhitePoint rgb = t.WhitePoint;
            // The extra half pixel overlaps neighbouring cells so no gaps show between them.
            var rect = new Rectangle
            {
                Width = cell + 0.5, Height = StripHeight,
                Fill = new SolidColorBrush(Color.FromRgb(Byte(rgb.R * t.Brightness), Byte(rgb.G * t.Brightness), Byte(rgb.B * t.Brightness))),
            };
            Canvas.SetLeft(rect, i * cell);
            _strip.Children.Add(rect);
        }

        // Outline drawn over the colour cells.
        _strip.Children.Add(new Rectangle { Width = StripWidth, Height = StripHeight, Stroke = Brushes.Gray, StrokeThickness = 1 });
        foreach (int hour in new[] { 0, 6, 12, 18, 24 })
        {
            var label = new TextBlock { Text = $"{hour % 24:00}:00", FontSize = 11, Opacity = 0.7 };
            // Hour 6 sits at 120 px. Hour 24 is labelled "00:00" and pulled in to 448 px so it
            // fits inside the canvas.
            Canvas.SetLeft(label, Math.Min(hour / 24.0 * StripWidth, StripWidth - 32));
            Canvas.SetTop(label, StripHeight + 2);
            _strip.Children.Add(label);
        }

        // Now: a dark marker over the strip.
        double nowX = DateTime.Now.TimeOfDay.TotalMinutes / 1440.0 * StripWidth;
        var marker = new Rectangle { Width = 3, Height = StripHeight + 6, Fill = Brushes.Black, Stroke = Brushes.White, StrokeThickness = 1 };
        // Centres the 3 px marker on the time and lets it stand 3 px past the strip at top and
        // bottom.
        Canvas.SetLeft(marker, nowX - 1.5);
        Canvas.SetTop(marker, -3);
        _strip.Children.Add(marker);
    }

    /// <summary>
    /// Rounds and clamps a 0–1 channel to a byte, e.g. 0.5 gives 127.5, which rounds to 128.
    /// </summary>
    private static byte Byte(double v) => (byte)Math.Clamp(Math.Round(v * 255), 0, 255);

    private void UpdateStatus()
    {
        // The warning is refreshed even during a preview; only the status line is left alone.
        _warning.Text = _app.NightModeNote;
        _warning.IsVisible = _warning.Text.Length > 0;
        if (_previewTimer is not null) return; // The status line is showing a preview; don't fight it.
        _status.Text = _app.StatusText + (_app.LimitNote.Length > 0 ? "\n" + _app.LimitNote : "");
    }

    private void Save()
    {
        // Revalidates rather than trusting the button state. A failure is also shown as a toast
        // with the same message.
        Schedule? schedule = Draft();
        if (schedule is null)
        {
            Toast.Show("Not saved: " + _problem.Text, warn: true);
            return;
        }

        // The pause end time and last update check aren't on the form, so they are carried over
        // from the old settings.
        Settings old = _app.Settings;
        var settings = new Settings
        {
            Schedule = schedule,
            PausedUntil = old.PausedUntil,
            PauseForApps = AppLines(),
            Nudges = new NudgeSettings
            {
                WindDown = _daily[NudgeKind.WindDown].IsChecked == true,
                MorningDaylight = _daily[NudgeKind.MorningDaylight].IsChecked == true,
                CoffeeStart = _daily[NudgeKind.CoffeeStart].IsChecked == true,
                CoffeeCutoff = _daily[NudgeKind.CoffeeCutoff].IsChecked == true,
                EyeFocus = Interval(NudgeKind.EyeFocus),
                EyeFocusSeconds = (_eyeSeconds.SelectedItem as int?) ?? 5,
                Breathe = Interval(NudgeKind.Breathe),
                Walk = Interval(NudgeKind.Walk),
                Water = Interval(NudgeKind.Water),
                Posture = Interval(NudgeKind.Posture),
                Gratitude = Interval(NudgeKind.Gratitude),
            },
            PauseHotkey = _hotkey.IsChecked == true,
            CheckForUpdates = _updates.IsChecked == true,
            LastUpdateCheck = old.LastUpdateCheck,
        };

        string autostart = "";
        bool wantsLogin = _startAtLogin.IsChecked == true;
        // The login setting is changed only when the box differs from the current state. If that
        // fails, the box is reset to the real state and the rest of the save still goes ahead.
        if (wantsLogin != _app.Watch.StartsAtLogin)
        {
            try
            {
                _app.Watch.StartsAtLogin = wantsLogin;
                autostart = wantsLogin ? " Starts when you sign in." : " No longer starts when you sign in.";
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Security.SecurityException)
            {
                Toast.Show("Couldn't change starting at sign-in: " + ex.Message, warn: true);
                _startAtLogin.IsChecked = _app.Watch.StartsAtLogin;
            }
        }

        // The new settings are in place before Save runs. If Save returns false, the hotkey and
        // the tick below are skipped.
        _app.ReplaceSettings(settings);
        string place = schedule.Place is null ? "" : ", " + schedule.Place.Name;
        if (!_app.Save($"Saved: wake {schedule.Wake:HH:mm}, bed {schedule.Bed:HH:mm}{place}, {schedule.Profile} colours.{autostart}")) return;
        // The hotkey is re-applied only when its setting changed.
        if (settings.PauseHotkey != old.PauseHotkey) _app.ApplyHotkey();
        _app.Tick(checkNudges: false);
    }

    private void TogglePreview()
    {
        // A second click stops a running preview.
        if (_previewTimer is not null) { StopPreview(); return; }
        Schedule? schedule = Draft();
        if (schedule is null) return;

        // Start at wake and step through a whole day, six simulated minutes
        // every tenth of a second.
        var sun = Controller.SunTimes(schedule.Place);
        TimeOnly? sunset = sun?.Sunset;
        (var wake, _) = schedule.TimesOn(DateOnly.FromDateTime(DateTime.Now));
        DateTime start = DateTime.Today + wake.ToTimeSpan();
        int step = 0;
        _preview.Content = "Stop preview";
        // At 100 ms per 6-minute step, the 240 steps of a day take 24 seconds.
        _previewTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        _previewTimer.Tick += (_, _) =>
        {
            // Stops after step 240, which shows start + 24 h.
            if (++step > (24 * 60) / 6) { StopPreview(); return; }
            DateTime at = start.AddMinutes(step * 6);
            // The preview target is handed to the controller, and the tick makes it take effect.
            _app.Preview = Curve.At(schedule, at, sunset);
            _app.Tick(checkNudges: false);
            _status.Text = $"Preview {at:HH:mm}: {_app.Current.Kelvin:F0} K · {_app.Current.Brightness:P0}";
        };
        _previewTimer.Start();
    }

    private void StopPreview()
    {
        _previewTimer?.Stop();
        _previewTimer = null;
        _preview.Content = "Preview my day";
        // Clearing Preview and ticking brings the screen back to the live schedule. The status
        // line keeps the last preview text until the controller next raises Changed.
        _app.Preview = null;
        _app.Tick(checkNudges: false);
    }
}
