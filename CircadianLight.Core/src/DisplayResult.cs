namespace CircadianLight.Core;

/// <summary>A display's name and the strength of the adjustment applied to it.</summary>
public sealed record DisplayResult(string Name, double Strength);
