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

    /// <summary>
    /// This computer's latitude and longitude, or null when the service is off, not allowed, or
    /// has no fix within <paramref name="timeout"/>. Geolocator.GetGeopositionAsync is started and
    /// its IAsyncInfo polled; the caller has initialised the Windows Runtime.
    /// </summary>
    public static unsafe (double lat, double lon)? TryGet(TimeSpan timeout)
    {
        const string className = "Windows.Devices.Geolocation.Geolocator";
        if (WindowsCreateString(className, className.Length, out var name) < 0) return null;
        nint instance = 0, locator = 0, operation = 0, info = 0, position = 0, coordinate = 0;
        try
        {
            if (RoActivateInstance(name, out instance) < 0) return null;
            var iid = IIDGeolocator;
            if (QueryInterface(instance, &iid, &locator) < 0) return null;
            // IGeolocator, after IInspectable's six: 13 is GetGeopositionAsync
            if (Get(locator, 13, &operation) < 0) return null;
            iid = IIDAsyncInfo;
            if (QueryInterface(operation, &iid, &info) < 0) return null;
            // IAsyncInfo: 7 is get_Status (0 started, 1 completed), 9 is Cancel
            var deadline = DateTime.UtcNow + timeout;
            int status;
            while (Get(info, 7, &status) >= 0 && status == 0 && DateTime.UtcNow < deadline)
                Thread.Sleep(100);
            if (status != 1)
            {
                ((delegate* unmanaged[Stdcall]<nint, int>)VTable(info)[9])(info);
                return null;
            }
            // IAsyncOperation<Geoposition>: 8 is GetResults; IGeoposition: 6 is get_Coordinate;
            // IGeocoordinate: 6 is get_Latitude, 7 get_Longitude
            double lat, lon;
            if (Get(operation, 8, &position) < 0 || Get(position, 6, &coordinate) < 0
                || Get(coordinate, 6, &lat) < 0 || Get(coordinate, 7, &lon) < 0) return null;
            return (lat, lon);
        }
        finally
        {
            foreach (var unknown in new[] { coordinate, position, info, operation, locator, instance })
                if (unknown != 0) ((delegate* unmanaged[Stdcall]<nint, uint>)VTable(unknown)[2])(unknown);
            WindowsDeleteString(name);
        }
    }

    private static unsafe int QueryInterface(nint instance, Guid* iid, nint* result) =>
        ((delegate* unmanaged[Stdcall]<nint, Guid*, nint*, int>)VTable(instance)[0])(instance, iid, result);

    /// <summary>A property getter or one-result method at <paramref name="slot"/> of the instance's method table.</summary>
    private static unsafe int Get<T>(nint instance, int slot, T* result) where T : unmanaged =>
        ((delegate* unmanaged[Stdcall]<nint, T*, int>)VTable(instance)[slot])(instance, result);
}
