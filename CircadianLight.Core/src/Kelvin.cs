namespace CircadianLight.Core;

/// <summary>
/// Colour temperature to a display white point: from <b>1700 K</b>, deep amber, the warmest
/// accepted, up to D65 at <b>6500 K</b>, the white left untouched.
/// </summary>
/// <remarks>
/// Every display draws white by driving red, green and blue together, so the Kelvin is all that
/// decides anything: its black-body white at that temperature.
/// <para>
/// The gains are the linear colour a black body gives off at that temperature, on the sRGB
/// primaries, taken relative to D65 and scaled so the strongest channel is 1, then encoded with
/// a 2.2 gamma: displays take encoded values.
/// </para>
/// </remarks>
public static class Kelvin
{
    /// <summary>Warmest accepted (<c>minK</c>).</summary>
    public const int Min = 1700;

    /// <summary>D65, the white the displays are left at (<c>maxK</c>).</summary>
    public const int Max = 6500;

    /// <summary>
    /// <paramref name="kelvin"/>'s white point — red, green and blue gains, encoded, the strongest
    /// at 1 — clamped to <see cref="Min"/> and <see cref="Max"/>.
    /// </summary>
    public static WhitePoint ToWhitePoint(this double kelvin)
    {
        kelvin = Math.Clamp(kelvin, Min, Max);
        var (r, g, b) = LinearRgb(kelvin);
        (r, g, b) = (r / Reference.R, g / Reference.G, b / Reference.B);
        var peak = Math.Max(r, Math.Max(g, b));
        return new WhitePoint(Encode(r / peak), Encode(g / peak), Encode(b / peak));
    }

    /// <summary>The linear gain to the gamma-encoded value a display is driven with.</summary>
    static double Encode(double linear) => Math.Pow(Math.Max(linear, 0), 1 / 2.2);

    /// <summary>
    /// The linear RGB of a black-body glow at <paramref name="t"/> Kelvin: its chromaticity from a
    /// cubic fit, taken at unit luminance through XYZ to the sRGB primaries, negatives clipped.
    /// </summary>
    static (double R, double G, double B) LinearRgb(double t)
    {
        var (t2, t3) = (t * t, t * t * t);
        var x = t <= 4000 ? -2.661239e8 / t3 - 2.343589e5 / t2 + 8.776956e2 / t + 0.179910
            : -3.0258469e9 / t3 + 2.1070379e6 / t2 + 2.226347e2 / t + 0.240390;
        var (x2, x3) = (x * x, x * x * x);
        var y = t <= 2222 ? -1.1063814 * x3 - 1.34811020 * x2 + 2.18555832 * x - 0.20219683
            : t <= 4000 ? -0.9549476 * x3 - 1.37418593 * x2 + 2.09137015 * x - 0.16748867
            : 3.0817580 * x3 - 5.87338670 * x2 + 3.75112997 * x - 0.37001483;
        var (rx, gx) = (x / y, 1.0);
        var rz = (1.0 - x - y) / y;
        return (Math.Max(3.2406 * rx - 1.5372 * gx - 0.4986 * rz, 0),
                Math.Max(-0.9689 * rx + 1.8758 * gx + 0.0415 * rz, 0),
                Math.Max(0.0557 * rx - 0.204 * gx + 1.057 * rz, 0));
    }

    /// <summary>Blackbody white at D65, the reference the gains are normalised to.</summary>
    static readonly (double R, double G, double B) Reference = LinearRgb(Max);
}
