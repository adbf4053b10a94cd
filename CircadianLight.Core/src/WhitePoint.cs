namespace CircadianLight.Core;

/// <summary>Red, green and blue gains for a display's white; 1 on every channel leaves it untouched.</summary>
public readonly record struct WhitePoint(double R, double G, double B)
{
    /// <summary>The white left as it is.</summary>
    public static readonly WhitePoint Neutral = new(1, 1, 1);

    /// <summary>
    /// This point taken only <paramref name="strength"/> of the way from <see cref="Neutral"/>:
    /// 0 gives the neutral white, 1 this point.
    /// </summary>
    public WhitePoint Scaled(double strength) =>
        new(1 + (R - 1) * strength, 1 + (G - 1) * strength, 1 + (B - 1) * strength);
}
