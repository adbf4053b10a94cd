using System;

namespace CircadianLight.Core;

/// <summary>
/// The arithmetic core: where colours sit on the day, evening and wind-down curves, and whether the user's in bed.
/// </summary>
public static class Curve
{
    /// <summary>The floor of the brightness values a schedule may use.</summary>
    public const double MinBrightness = 0.3;

    /// <summary>Desired colour temperature and brightness at <paramref name="now"/>: the day, evening, wind-down and night targets joined by eased ramps across the day block <paramref name="now"/> falls in. <paramref name="sunset"/>, when given, moves the start of the evening ramp to it, kept between six and four hours before bed. More than 24 hours into the block gives night.</summary>
    public static Target At(Schedule s, DateTime now, TimeOnly? sunset = null)
    {
        var (wake, bedTime, dayStart) = Day(s, now);
        var mins = (now - dayStart).TotalMinutes;
        if (mins >= 24 * 60) return new(s.NightKelvin, s.NightBrightness);
        return Evaluate(s, wake, bedTime, mins, sunset);
    }

    /// <summary>Desired state from a bare clock time — the weekday wake/bed pair against the time alone, ignoring which day is running.</summary>
    public static Target AtClock(Schedule s, TimeOnly now, TimeOnly? sunset = null) => Evaluate(s, s.Wake, s.Bed, MinutesAfter(s.Wake, now), sunset);

    private static Target Evaluate(Schedule s, TimeOnly wake, TimeOnly bedTime, double t, TimeOnly? sunset)
    {
        var bedOffset   = MinutesAfter(wake, bedTime);
        // The evening ramp starts at sunset when known, kept six to four hours before bed; otherwise four hours before bed.
        var dayEnd      = sunset is { } s0 ? Math.Clamp(MinutesAfter(wake, s0), bedOffset - 360, bedOffset - 240) : bedOffset - 240;
        var day         = new Target(s.DayKelvin, s.DayBrightness);
        var evening     = new Target(s.EveningKelvin, s.EveningBrightness);
        var windDown    = new Target(s.WindDownKelvin, s.WindDownBrightness);
        var night       = new Target(s.NightKelvin, s.NightBrightness);
        (double At, Target)[] anchors =
        [
            (0, night), (60, day), (dayEnd, day), (dayEnd + 60, evening), (bedOffset - 90, evening), (bedOffset - 30, windDown), (bedOffset, windDown), (bedOffset + 30, night), (24 * 60, night),
        ];
        for (var i = 0; i < anchors.Length - 1; i++)
        {
            var ((a, cur), (b, nxt)) = (anchors[i], anchors[i + 1]);
            if (t < a || t >= b) continue;
            // SmoothStep eases each ramp so the joins between pieces have no corners.
            var u = SmoothStep((t - a) / (b - a));
            return new(MiredLerp(cur.Kelvin, nxt.Kelvin, u), cur.Brightness + (nxt.Brightness - cur.Brightness) * u);
        }
        // Unreachable: anchors start at 0, end at 24h, and t is normalised to [0, 24h).
        return night;
    }

    /// <summary>The wake/bed pair of the day block <paramref name="now"/> falls in, and when that block began (its wake time): today's once today's wake has passed, otherwise yesterday's.</summary>
    public static (TimeOnly Wake, TimeOnly Bed, DateTime DayStart) Day(Schedule s, DateTime now)
    {
        var today  = DateOnly.FromDateTime(now);
        var (wake, bed) = s.TimesOn(today);
        var dayStart = today.ToDateTime(wake);
        if (now >= dayStart) return (wake, bed, dayStart);
        var (wakePrev, bedPrev) = s.TimesOn(today.AddDays(-1));
        return (wakePrev, bedPrev, today.AddDays(-1).ToDateTime(wakePrev));
    }

    /// <summary>Is the user asleep at <paramref name="now"/>, i.e. past bed time in its day block?</summary>
    public static bool IsAsleep(Schedule s, DateTime now)
    {
        var (wake, bed, dayStart) = Day(s, now);
        return (now - dayStart).TotalMinutes >= MinutesAfter(wake, bed);
    }

    /// <summary>Remaining awake minutes at <paramref name="now"/> in its day block; negative once asleep.</summary>
    public static double MinutesToBed(Schedule s, DateTime now)
    {
        var (wake, bed, dayStart) = Day(s, now);
        return MinutesAfter(wake, bed) - (now - dayStart).TotalMinutes;
    }

    /// <summary>When the next wake falls — today's while it is still ahead, otherwise tomorrow's.</summary>
    public static DateTime NextWake(Schedule s, DateTime now)
    {
        var today = DateOnly.FromDateTime(now);
        var wake  = today.ToDateTime(s.TimesOn(today).Wake);
        return wake > now ? wake : today.AddDays(1).ToDateTime(s.TimesOn(today.AddDays(1)).Wake);
    }

    /// <summary>Minutes from <paramref name="from"/> to <paramref name="to"/>, wrapping around midnight.</summary>
    public static double MinutesAfter(TimeOnly from, TimeOnly to) => ((to.ToTimeSpan() - from.ToTimeSpan()).TotalMinutes + 1440) % 1440;

    private static double SmoothStep(double x) => x * x * (3 - 2 * x);

    private static double MiredLerp(double k1, double k2, double f) => 1_000_000 / (1_000_000 / k1 + (1_000_000 / k2 - 1_000_000 / k1) * f);
}
