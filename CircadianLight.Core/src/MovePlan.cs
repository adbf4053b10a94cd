using System;

namespace CircadianLight.Core;

/// <summary>A day-by-day move of wake/bed toward a new schedule: each day both times shift the short way round the clock, the longer leg by <see cref="MinutesPerDay"/>, so the final day ends exactly on the new pair.</summary>
public sealed record MovePlan(DateOnly Start, TimeOnly FromWake, TimeOnly FromBed, TimeOnly ToWake, TimeOnly ToBed, int MinutesPerDay)
{
    /// <summary>Signed clock distance from <paramref name="from"/> to <paramref name="to"/> in [−720, 720).</summary>
    private static double Shortest(TimeOnly from, TimeOnly to) => (Curve.MinutesAfter(from, to) + 720) % 1440 - 720;

    /// <summary>The longer leg's clock distance in minutes, at least 1.</summary>
    private double Largest => Math.Max(1, Math.Max(Math.Abs(Shortest(FromWake, ToWake)), Math.Abs(Shortest(FromBed, ToBed))));

    /// <summary>How far through the move <paramref name="day"/> is, 0–1 — the longest leg's distance covered at <see cref="MinutesPerDay"/> a day.</summary>
    public double Progress(DateOnly day)
    {
        return Math.Clamp((day.DayNumber - Start.DayNumber + 1) * MinutesPerDay / Largest, 0, 1);
    }

    public bool IsComplete(DateOnly day) => Progress(day) >= 1;

    /// <summary>First day on the new pair.</summary>
    public DateOnly FinishDate
    {
        get
        {
            return Start.AddDays((int)Math.Ceiling(Largest / MinutesPerDay) - 1);
        }
    }

    public (TimeOnly Wake, TimeOnly Bed) TimesOn(DateOnly day)
    {
        double f = Progress(day);
        return (FromWake.AddMinutes(Math.Round(Shortest(FromWake, ToWake) * f)), FromBed.AddMinutes(Math.Round(Shortest(FromBed, ToBed) * f)));
    }
}
