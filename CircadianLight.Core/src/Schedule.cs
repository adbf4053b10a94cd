using System;
using System.Linq;

namespace CircadianLight.Core;

/// <summary>
/// User's schedule.
/// </summary>
public sealed record Schedule
{
    public TimeOnly                          Wake     { get; init; } = new(6, 30);
    public TimeOnly                          Bed      { get; init; } = new(22, 30);
    /// <summary>Optional weekend override — null = use <see cref="Wake"/>/<see cref="Bed"/> at weekends too.</summary>
    public TimeOnly?                         WeekendWake { get; init; }
    public TimeOnly?                         WeekendBed  { get; init; }
    public MovePlan?                         Move        { get; init; }
    public Place?                            Place       { get; init; }
    /// <summary>Descriptive name of the colour-temperature profile behind the kelvin numbers below.</summary>
    public string?                           Profile       { get; init; } = "Standard";
    public int                               DayKelvin     { get; init; } = 6500;
    public int                               EveningKelvin { get; init; } = 4000;
    public int                               WindDownKelvin { get; init; } = 2700;
    public int                               NightKelvin   { get; init; } = 1900;
    public double                            DayBrightness     { get; init; } = 1.0;
    public double                            EveningBrightness { get; init; } = 1.0;
    public double                            WindDownBrightness { get; init; } = 0.9;
    public double                            NightBrightness    { get; init; } = 0.8;

    /// <summary>Wake/bed times that apply on <paramref name="day"/> — from the Move when one is set, otherwise the weekend override (wake on Saturdays and Sundays, bed on Fridays and Saturdays) or the weekday pair.</summary>
    public (TimeOnly Wake, TimeOnly Bed) TimesOn(DateOnly day) =>
        Move?.TimesOn(day) ?? (
            day.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday ? WeekendWake ?? Wake : Wake,
            day.DayOfWeek is DayOfWeek.Friday or DayOfWeek.Saturday ? WeekendBed  ?? Bed  : Bed);

    /// <summary>Whether the schedule can be saved and used (wake/bed pairs, move leg, kelvin range), or why it cannot.</summary>
    public string? Problem()
    {
        // Every wake/bed pair — weekday, weekend override, and the move leg's own pair — must leave a real awake period.
        if (AwakeProblem(Wake, Bed) is { } problem) return problem;
        if (WeekendWake is not null || WeekendBed is not null)
            foreach (var weekendWake in new[] { Wake, WeekendWake ?? Wake })
            foreach (var weekendBed in new[] { Bed, WeekendBed ?? Bed })
                if (AwakeProblem(weekendWake, weekendBed) is { } weekendProblem)
                    return "Weekend times: " + weekendProblem.ToLowerInvariant();
        if (Move is { } move && AwakeProblem(move.ToWake, move.ToBed) is { } moveProblem)
            return "New times: " + moveProblem.ToLowerInvariant();
        if (Move is { MinutesPerDay: < 15 or > 180 }) return "Move by 15 to 180 minutes a day.";
        if (new[] { DayKelvin, EveningKelvin, WindDownKelvin, NightKelvin }.Any(k => k is < Kelvin.Min or > Kelvin.Max))
            return "Colour temperatures must be 1700–6500 K.";
        if (new[] { DayBrightness, EveningBrightness, WindDownBrightness, NightBrightness }.Any(b => b is < Curve.MinBrightness or > 1))
            return $"Brightness must be {Curve.MinBrightness:P0}–100%.";
        return null;
    }

    // At least 8 awake hours, and at least 4 hours between bedtime and waking — guards against swapped times but allows a sleep-in or night-owl schedule.
    private static string? AwakeProblem(TimeOnly wake, TimeOnly bed) => (Curve.MinutesAfter(wake, bed) / 60) switch
    {
        < 8  => "Wake and bed times must be at least 8 hours apart.",
        > 20 => "Allow at least 4 hours between bedtime and waking.",
        _    => null,
    };
}
