namespace CircadianLight.Core;

/// <summary>A named set of the four colour temperatures and brightnesses, held in <paramref name="Colours"/>.</summary>
public sealed record Profile(string Name, string Description, Schedule Colours)
{
    /// <summary>The profiles offered; "Standard" is the schedule's own defaults.</summary>
    public static IReadOnlyList<Profile> BuiltIn { get; } =
    [
        new("Standard", "Daylight white by day, warming through the evening to candlelight at night.", new Schedule()),
    ];

    /// <summary>The built-in profile whose colours <paramref name="s"/> has, or null for colours of its own.</summary>
    public static Profile? Matching(Schedule s) => BuiltIn.FirstOrDefault(p => p.ApplyTo(s) == s with { Profile = p.Name });

    /// <summary><paramref name="s"/> with this profile's colours and name.</summary>
    public Schedule ApplyTo(Schedule s) => s with
    {
        Profile = Name,
        DayKelvin = Colours.DayKelvin,
        EveningKelvin = Colours.EveningKelvin,
        WindDownKelvin = Colours.WindDownKelvin,
        NightKelvin = Colours.NightKelvin,
        DayBrightness = Colours.DayBrightness,
        EveningBrightness = Colours.EveningBrightness,
        WindDownBrightness = Colours.WindDownBrightness,
        NightBrightness = Colours.NightBrightness,
    };
}
