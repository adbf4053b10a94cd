namespace CircadianLight.Core;

/// <summary>A named place, south and west negative, whose sunset times the evening.</summary>
public sealed record Place(string Name, double Latitude, double Longitude)
{
    /// <summary>The places of the time zone table, once each, sorted by name.</summary>
    public static IReadOnlyList<Place> Cities { get; } = TimeZonePlaces.Places.OrderBy(p => p.Name, StringComparer.Ordinal).ToList();

    public override string ToString() => Name;
}
