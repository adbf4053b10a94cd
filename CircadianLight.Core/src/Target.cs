namespace CircadianLight.Core;

/// <summary>
/// Desired colour temperature (K) and brightness at one moment — the value returned by <see cref="Curve.At"/>.
/// </summary>
public readonly record struct Target(double Kelvin, double Brightness)
{
    public WhitePoint WhitePoint => Kelvin.ToWhitePoint();
}
