namespace CircadianLight.Core;

/// <summary>One nudge on or off, and, for the kinds on a clock (<see cref="NudgeSettings.IntervalKinds"/>), every how many minutes of being at it.</summary>
public sealed record Reminder(bool On, int Minutes);

/// <summary>Which nudges may be given — every one off by default but <b>winddown</b>.</summary>
public sealed record NudgeSettings
{
    /// <summary>Wind down, between an hour and a half and half an hour before the day ends. <b>On.</b></summary>
    public bool WindDown { get; init; } = true;

    /// <summary>Daylight, between 15 and 75 minutes after the day starts.</summary>
    public bool MorningDaylight { get; init; }

    /// <summary>Coffee's fine now, between two and three hours after the day starts.</summary>
    public bool CoffeeStart { get; init; }

    /// <summary>No caffeine now, between eight and seven hours before the day ends, at least three hours into it.</summary>
    public bool CoffeeCutoff { get; init; }

    /// <summary>Reminders kept on a clock, all off: eye focus every 15 minutes for 5 seconds, breathe every hour, walk every 1½ hours, water every hour, posture every ¾ hour, gratitude every 20 minutes.</summary>
    public Reminder EyeFocus { get; init; } = new(false, 15);
    public int EyeFocusSeconds { get; init; } = 5;
    public Reminder Breathe { get; init; } = new(false, 60);
    public Reminder Walk { get; init; } = new(false, 90);
    public Reminder Water { get; init; } = new(false, 60);
    public Reminder Posture { get; init; } = new(false, 45);
    public Reminder Gratitude { get; init; } = new(false, 20);

    /// <summary>The reminder for <paramref name="kind"/> on a clock — <see langword="null"/> for one that falls at a point on the day (<see cref="DailyKinds"/>), which has no period to set.</summary>
    public Reminder? Interval(NudgeKind kind) => kind switch
    {
        NudgeKind.EyeFocus => EyeFocus, NudgeKind.Breathe => Breathe, NudgeKind.Walk => Walk, NudgeKind.Water => Water, NudgeKind.Posture => Posture, NudgeKind.Gratitude => Gratitude, _ => null,
    };

    /// <summary>Whether the nudge <paramref name="kind"/> that falls at a point on the day is on; <see langword="false"/> for the ones on a clock.</summary>
    public bool Daily(NudgeKind kind) => kind switch
    {
        NudgeKind.MorningDaylight => MorningDaylight, NudgeKind.CoffeeStart => CoffeeStart, NudgeKind.CoffeeCutoff => CoffeeCutoff, NudgeKind.WindDown => WindDown, _ => false,
    };

    /// <summary>The ones a period of time comes round on.</summary>
    public static readonly NudgeKind[] IntervalKinds = [NudgeKind.EyeFocus, NudgeKind.Breathe, NudgeKind.Walk, NudgeKind.Water, NudgeKind.Posture, NudgeKind.Gratitude];

    /// <summary>The ones that fall at a point on the day.</summary>
    public static readonly NudgeKind[] DailyKinds = [NudgeKind.MorningDaylight, NudgeKind.CoffeeStart, NudgeKind.CoffeeCutoff, NudgeKind.WindDown];
}

/// <summary>
/// Says when a nudge is due: a point on the day (<see cref="NudgeSettings.Daily"/>), shown the once
/// that day, or a timer on a clock running at the time you spend at the computer. Idle for
/// <see cref="IdleIsABreak"/> pauses the timers, and sets those in <see cref="ResetByIdle"/> back to the start.
/// </summary>
/// <remarks>
/// The previous tick and this one's moment and idle time go in, the nudge to show (or none) comes
/// out. The time between ticks is what counts, capped at five minutes so a sleep or a jump of the
/// clock isn't counted as time at the computer. While the schedule is asleep all timers start over.
/// </remarks>
public sealed class NudgeScheduler
{
    readonly Dictionary<NudgeKind, double> _minutes = [];
    readonly Dictionary<NudgeKind, DateTime> _shownForDay = [];
    DateTime? _last;

    /// <summary>Idle for this long counts as a break.</summary>
    public static readonly TimeSpan IdleIsABreak = TimeSpan.FromMinutes(5);

    /// <summary>The ones a break sets back to zero (the others keep their place).</summary>
    static readonly HashSet<NudgeKind> ResetByIdle = [NudgeKind.EyeFocus, NudgeKind.Walk, NudgeKind.Posture];

    /// <summary>What falls at <paramref name="now"/> after <paramref name="idle"/>: nothing while asleep (<see cref="Curve.IsAsleep"/>), on a break or in <paramref name="quiet"/> hours, else the first daily nudge due and not yet shown today, else the first timer that has run its minutes.</summary>
    public NudgeKind? Tick(DateTime now, Schedule s, NudgeSettings n, TimeSpan idle, bool quiet)
    {
        var gap = Math.Clamp((now - (_last ?? now)).TotalMinutes, 0, 5);
        _last = now;
        var away = idle >= IdleIsABreak;
        if (Curve.IsAsleep(s, now)) { _minutes.Clear(); return null; }
        foreach (var kind in NudgeSettings.IntervalKinds)
            if (away && ResetByIdle.Contains(kind)) _minutes[kind] = 0;
            else if (!away) _minutes[kind] = _minutes.GetValueOrDefault(kind) + gap;
        if (quiet || away) return null;
        var (wake, bed, day) = Curve.Day(s, now);
        var minutes = (now - day).TotalMinutes;
        var left = Curve.MinutesAfter(wake, bed) - minutes;
        foreach (var kind in NudgeSettings.DailyKinds)
            if (n.Daily(kind) && _shownForDay.GetValueOrDefault(kind) != day
                && kind switch
                {
                    NudgeKind.MorningDaylight => minutes is >= 15 and < 75,
                    NudgeKind.CoffeeStart => minutes is >= 120 and < 180,
                    NudgeKind.CoffeeCutoff => left is <= 480 and > 420 && minutes >= 180,
                    NudgeKind.WindDown => left is <= 90 and > 30,
                    _ => false,
                })
            { _shownForDay[kind] = day; return kind; }
        foreach (var kind in NudgeSettings.IntervalKinds)
            if (n.Interval(kind) is { On: true } r && _minutes.GetValueOrDefault(kind) >= r.Minutes)
            { _minutes[kind] = 0; return kind; }
        return null;
    }
}
