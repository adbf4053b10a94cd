using System.Runtime.Versioning;
using System.Security;
using Microsoft.Win32;

namespace CircadianLight.App.Platform.Windows;

/// <summary>
/// The GdiICMGammaRange registry value: at 256 Windows lets gamma ramps stray further from the
/// identity, so full warmth is taken. Writing it needs an administrator (the installer), and it
/// takes effect after a restart. Exit codes: 0 done, 2 refused.
/// </summary>
[SupportedOSPlatform("windows")]
internal static class GammaRange
{
    private const string Key = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ICM";
    private const string Value = "GdiICMGammaRange";
    private const int Expanded = 256;

    public static bool IsExpanded()
    {
        using var key = Registry.LocalMachine.OpenSubKey(Key);
        return key?.GetValue(Value) is int range && range >= Expanded;
    }

    public static int Expand() => Change(key => key.SetValue(Value, Expanded, RegistryValueKind.DWord));

    public static int Revert() => Change(key => key.DeleteValue(Value, throwOnMissingValue: false));

    private static int Change(Action<RegistryKey> change)
    {
        try
        {
            using var key = Registry.LocalMachine.CreateSubKey(Key);
            change(key);
            return 0;
        }
        catch (Exception e) when (e is UnauthorizedAccessException or SecurityException or IOException)
        {
            Log.Write("Gamma range not changed: " + e.Message);
            return 2;
        }
    }
}
