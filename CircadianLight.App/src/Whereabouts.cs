/*
 * Keeps the place the night is timed from: a position found by Windows, or else a named place for
 * the local time zone and region. Refresh looks at most once a day on a background thread and
 * posts the answer to the UI thread. It calls the supplied action only when the rounded place
 * differs from the current one. CheckTimeZone resets the found place and the daily guard, so the
 * next Refresh looks again. UseSample pins a fixed place, blocks later lookups and discards one
 * already in flight. Check writes a one-off diagnostic file.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using CircadianLight.Core;

namespace CircadianLight.App;

/// Where to time the night from. On Windows we ask the system for a position (the location service, which Windows aggregates from GPS, Wi-Fi, cell and IP); wherever that isn't available — Mac, Linux, or Windows switched off — we fall back to the time zone, which is a city's worth of places and good enough for nightfall.
///
/// Settings → Privacy → Location off, or this app not allowed to use it, gets the time zone. The lookup is silent: no prompt, no third party.
internal static class Whereabouts
{
    /// <summary>
    /// The zone last seen, which CheckTimeZone compares against to notice a change.
    /// </summary>
    private static string _zone = TimeZoneInfo.Local.Id;
    private static Place? _located;
    private static bool _sample;
    /// <summary>
    /// Default never equals today, so the first Refresh always looks.
    /// </summary>
    private static DateOnly _lookedUp;      // once per day
    /// <summary>
    /// True while a lookup thread is running, so that a second one isn't started.
    /// </summary>
    private static bool _looking;

    [DllImport("combase.dll")]
    private static extern int RoInitialize(int initType);   // 1 = multithreaded; harmless if already done

    /// <summary>
    /// A found position wins; otherwise the zone's place, which can be null.
    /// </summary>
    public static Place? Current => _located ?? TimeZonePlace;

    /// the nearest named place to this computer's time zone, or null where there isn't one. For the explanation in the parameters tab.
    public static Place? TimeZonePlace
    {
        get
        {
            var nearest = TimeZonePlaces.For(TimeZoneInfo.Local, Region);
            // The with-expression copies the place with only its name changed, so Melbourne
            // becomes "Melbourne (time zone)"; Describe strips the suffix again.
            return nearest is null ? null : nearest with { Name = nearest.Name + " (time zone)" };
        }
    }
    public static string Describe()
    {
        if (_located is { } place) return $"{place.Name}, from this computer's location";
        if (TimeZonePlace is { } t) return $"{t.Name.Replace(" (time zone)", "")}, from this computer's time zone" +
            (OperatingSystem.IsWindows() ? ". Turn on Location in Windows' privacy settings to be exact" : "");
        // Reached only when neither a found position nor a zone place exists.
        return "no place for this time zone, so evening starts 4 hours before bed";
    }

    /// The computer's two-letter region, or null if it can't be read.
    private static string? Region
    {
        // Any exception from reading the region becomes null.
        get { try { return RegionInfo.CurrentRegion.TwoLetterISORegionName; } catch { return null; } }
    }

    public static bool CheckTimeZone()
    {
        // Without clearing the cache, Local could keep returning the zone from startup and a
        // change would go unseen.
        TimeZoneInfo.ClearCachedData();
        if (TimeZoneInfo.Local.Id == _zone) return false;
        Log.Write($"Time zone changed: {_zone} → {TimeZoneInfo.Local.Id}");
        _zone = TimeZoneInfo.Local.Id;
        // Until Refresh finds a position, Current falls back to the new zone's place.
        _located = null;
        _lookedUp = default;        // look where we are now, on the next look
        return true;
    }

    /// Ask the system once a day. On Windows it answers within a few seconds.
    public static void Refresh(Action changed)
    {
        var today = DateOnly.FromDateTime(DateTime.Now);
        // A call at 09:00 and another at 21:00 on the same day leave only the first to look; after
        // midnight it looks again.
        if (_sample || _looking || _lookedUp == today || !OperatingSystem.IsWindows()) return;
        _looking = true;
        // The date is set before the thread starts, so a failed or empty lookup also uses up the
        // day.
        _lookedUp = today;

        // to keep this off both the UI thread (which would stall the screen) and the Core library (free of OS code).
        var thread = new Thread(() =>
        {
            (double lat, double lon)? found = null;
            // TryGet is allowed up to 20 seconds, and any exception is logged and treated as no
            // answer.
            try { RoInitialize(1); found = Platform.Windows.WindowsLocation.TryGet(TimeSpan.FromSeconds(20)); }
            catch (Exception ex) { Log.Write($"Location lookup failed: {ex.Message}"); }
            // Fields are changed and the action is run on the UI thread only.
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                _looking = false;
                if (_sample) return;        // give a sample or --demo place the last word
                if (found is not var (lat, lon))    // "_located" untouched: the time zone is still good at night
                { Log.Write("Location: Windows didn't say; using the time zone"); return; }
                // -37.8136, 144.9631 becomes -37.81, 144.96.
                var (y, x) = (Math.Round(lat, 2), Math.Round(lon, 2));   // round before naming, so a city's coordinates name its own city
                var city = TimeZonePlaces.Nearest(y, x);
                var place = new Place(city is null ? "Your location" : $"Near {city.Name}", y, x);
                // Record equality covers the name and the rounded coordinates, so a repeat lookup
                // from the same spot raises no change.
                if (place == _located) return;
                _located = place;
                Log.Write($"Location: {place.Name}");
                changed();
            });
        })
        { IsBackground = true, Name = "Location" };
        // MTA matches RoInitialize(1), and it must be set before Start.
        if (OperatingSystem.IsWindows()) thread.SetApartmentState(ApartmentState.MTA);
        thread.Start();     // until then, Current is the time zone's place
    }

    /// Dev only: settle the place and the zone it's in, so the shots of a night don't show this computer's location.
    public static void UseSample(Place place, string ianaZone)
    {
        // An unknown id throws here, before any field changes.
        var zone = TimeZoneInfo.FindSystemTimeZoneById(ianaZone);
        _located = place;
        // The sample flag stops Refresh from starting a lookup and makes a pending result return
        // unused.
        _sample = true;
        SampleZone = zone;   // graph's line is the zone it's drawing in
    }
    /// <summary>
    /// Null until UseSample sets it.
    /// </summary>
    public static TimeZoneInfo? SampleZone { get; private set; }

    /// Diagnostics: write the time zone, its region and city, and Windows' location to where.txt beside the settings.
    public static int Check()
    {
        var lines = new List<string> { $"Time zone: {TimeZoneInfo.Local.Id}, region {Region}",
                                       $"Time zone city: {TimeZonePlace}" };
        if (OperatingSystem.IsWindows())
        {
            // Runs on the calling thread, so Check can block for up to 20 seconds.
            RoInitialize(1);
            var w = Platform.Windows.WindowsLocation.TryGet(TimeSpan.FromSeconds(20));
            lines.Add(w is { } p ? $"Windows location: {Math.Round(p.lat, 2)}, {Math.Round(p.lon, 2)} (near {TimeZonePlaces.Nearest(p.lat, p.lon)})"
                                 : "Windows location: not available (off, not allowed, or no answer in 20 s)");
        }
        var path = Path.Combine(Path.GetDirectoryName(AppPaths.SettingsFile)!, "where.txt");
        // Creates the settings folder if it doesn't exist yet, so that writing the file succeeds.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllLines(path, lines);
        return 0;   // the answer is in the file, not the exit code
    }
}
