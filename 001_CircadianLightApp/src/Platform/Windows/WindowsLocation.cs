/*
 * Declares the combase.dll entry points for activating a WinRT class and for creating and freeing
 * HSTRINGs, and the interface IDs used to drive the location service through raw COM vtables.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace CircadianLight.App.Platform.Windows;

/// Where this computer is, per Windows' location service. Windows decides the source (GPS, Wi-Fi, or a
/// network provider); we don't link the WinRT type library, we drive its COM interface directly, with
/// no dependency.
///
/// Needs Settings → Privacy → Location on, and this app allowed to use it. Silent if Windows can't get a
/// fix; the caller falls back to the time zone.
[SupportedOSPlatform("windows")]
internal static partial class WindowsLocation
{
    /// <summary>
    /// A COM object's first pointer-sized field points to its table of method pointers, so
    /// dereferencing the instance once yields that table.
    /// </summary>
    private static unsafe nint* VTable(nint instance) => *(nint**)instance;

    [DllImport("combase.dll")] private static extern int RoActivateInstance(nint activatableClassId, out nint instance);
    /// <summary>
    /// Each HSTRING made here must be freed with WindowsDeleteString once the call that uses it
    /// returns.
    /// </summary>
    [DllImport("combase.dll", CharSet = CharSet.Unicode)] private static extern int WindowsCreateString(string sourceString, int length, out nint hstring);
    [DllImport("combase.dll")] private static extern int WindowsDeleteString(nint hstring);

    private static readonly Guid IIDGeolocator = new("A9C3BF62-4524-4989-8AA9-DE019D2E551F");
    private static readonly Guid IIDAsyncInfo = new("00000036-0000-0000-C000-000000000046");
}
