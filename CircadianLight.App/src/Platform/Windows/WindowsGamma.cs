using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using CircadianLight.Core;

namespace CircadianLight.App.Platform.Windows;

/// <summary>
/// Each display's gamma ramp through GDI's SetDeviceGammaRamp. A driver refuses ramps that stray
/// too far from the identity (unless GdiICMGammaRange lifts the limit), so a refused ramp is
/// retried nearer neutral until the strongest one taken is found.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class WindowsGamma : IDisplayAdjuster
{
    public IReadOnlyList<DisplayResult> Apply(Target target) =>
        Screens().Select(s => new DisplayResult(s.Name, Strongest(s.Device, target))).ToList();

    public void Restore()
    {
        foreach (var (device, _) in Screens())
            Set(device, new Target(Kelvin.Max, 1), 1);
    }

    /// <summary>The full ramp for <paramref name="target"/> on each display, and whether its driver took it.</summary>
    public static IEnumerable<(string Name, bool Accepted)> TryFull(Target target) =>
        Screens().Select(s => (s.Name, Set(s.Device, target, 1))).ToList();

    /// <summary>Full strength if taken, else halving the gap between the last taken and the last refused, six times.</summary>
    private static double Strongest(string device, Target target)
    {
        if (Set(device, target, 1)) return 1;
        double taken = 0, refused = 1;
        for (var i = 0; i < 6; i++)
        {
            var mid = (taken + refused) / 2;
            if (Set(device, target, mid)) taken = mid;
            else refused = mid;
        }
        // A refused ramp leaves the last one taken in place; with none taken, neutral
        if (taken == 0) Set(device, target, 0);
        return taken;
    }

    /// <summary><paramref name="strength"/> of the way from neutral to <paramref name="target"/>'s white point and brightness.</summary>
    private static bool Set(string device, Target target, double strength)
    {
        var white = target.WhitePoint.Scaled(strength);
        var brightness = 1 + (target.Brightness - 1) * strength;
        var ramp = new ushort[3 * 256];
        for (var i = 0; i < 256; i++)
        {
            ramp[i] = Level(i, white.R * brightness);
            ramp[256 + i] = Level(i, white.G * brightness);
            ramp[512 + i] = Level(i, white.B * brightness);
        }

        var dc = CreateDC(null, device, null, 0);
        if (dc == 0) return false;
        try { return SetDeviceGammaRamp(dc, ramp); }
        finally { DeleteDC(dc); }
    }

    private static ushort Level(int i, double gain) => (ushort)Math.Clamp(Math.Round(i * 257 * gain), 0, 65535);

    /// <summary>The displays on the desktop: their GDI device and the monitor's name.</summary>
    private static List<(string Device, string Name)> Screens()
    {
        var screens = new List<(string, string)>();
        var adapter = new DisplayDevice { Size = Marshal.SizeOf<DisplayDevice>() };
        for (uint i = 0; EnumDisplayDevices(null, i, ref adapter, 0); i++)
        {
            if ((adapter.StateFlags & AttachedToDesktop) != 0)
            {
                var monitor = new DisplayDevice { Size = Marshal.SizeOf<DisplayDevice>() };
                var name = EnumDisplayDevices(adapter.DeviceName, 0, ref monitor, 0) && monitor.DeviceString.Length > 0
                    ? monitor.DeviceString : adapter.DeviceName;
                screens.Add((adapter.DeviceName, name));
            }
            adapter = new DisplayDevice { Size = Marshal.SizeOf<DisplayDevice>() };
        }
        return screens;
    }

    private const int AttachedToDesktop = 1;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DisplayDevice
    {
        public int Size;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceString;
        public int StateFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceKey;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool EnumDisplayDevices(string? device, uint index, ref DisplayDevice info, uint flags);

    [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
    private static extern nint CreateDC(string? driver, string device, string? output, nint initData);

    [DllImport("gdi32.dll")] private static extern bool DeleteDC(nint dc);

    [DllImport("gdi32.dll")] private static extern bool SetDeviceGammaRamp(nint dc, ushort[] ramp);
}
