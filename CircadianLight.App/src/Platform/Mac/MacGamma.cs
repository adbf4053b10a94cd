using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using CircadianLight.Core;

namespace CircadianLight.App.Platform.Mac;

/// <summary>
/// Each display's transfer table through CoreGraphics. Some hardware, a MacBook's built-in panel
/// among them, clamps the table, so it is read back to tell how much of the change was kept.
/// </summary>
[SupportedOSPlatform("macos")]
internal sealed class MacGamma : IDisplayAdjuster
{
    internal const string CoreGraphics = "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics";
    private const int Size = 256;

    public IReadOnlyList<DisplayResult> Apply(Target target)
    {
        var white = target.WhitePoint;
        var (r, g, b) = (white.R * target.Brightness, white.G * target.Brightness, white.B * target.Brightness);
        var wanted = 1 - Math.Min(r, Math.Min(g, b));
        var results = new List<DisplayResult>();
        var displays = Displays();
        for (var i = 0; i < displays.Length; i++)
        {
            var name = CGDisplayIsBuiltin(displays[i]) ? "Built-in display" : $"Display {i + 1}";
            if (CGSetDisplayTransferByTable(displays[i], Size, Table(r), Table(g), Table(b)) != 0)
            {
                results.Add(new(name, 0));
                continue;
            }
            var (gotR, gotG, gotB) = (new float[Size], new float[Size], new float[Size]);
            if (CGGetDisplayTransferByTable(displays[i], Size, gotR, gotG, gotB, out _) != 0 || wanted <= 0)
            {
                results.Add(new(name, 1));
                continue;
            }
            var kept = 1 - Math.Min(gotR[Size - 1], Math.Min(gotG[Size - 1], gotB[Size - 1]));
            results.Add(new(name, Math.Clamp(kept / wanted, 0, 1)));
        }
        return results;
    }

    public void Restore() => CGDisplayRestoreColorSyncSettings();

    private static float[] Table(double gain) =>
        Enumerable.Range(0, Size).Select(i => (float)(i / (double)(Size - 1) * gain)).ToArray();

    private static uint[] Displays()
    {
        var displays = new uint[16];
        return CGGetOnlineDisplayList((uint)displays.Length, displays, out var count) == 0 ? displays[..(int)count] : [];
    }

    [DllImport(CoreGraphics)] private static extern int CGGetOnlineDisplayList(uint max, uint[] displays, out uint count);
    [DllImport(CoreGraphics)] private static extern bool CGDisplayIsBuiltin(uint display);
    [DllImport(CoreGraphics)] private static extern int CGSetDisplayTransferByTable(uint display, uint size, float[] red, float[] green, float[] blue);
    [DllImport(CoreGraphics)] private static extern int CGGetDisplayTransferByTable(uint display, uint capacity, float[] red, float[] green, float[] blue, out uint count);
    [DllImport(CoreGraphics)] private static extern void CGDisplayRestoreColorSyncSettings();
}
