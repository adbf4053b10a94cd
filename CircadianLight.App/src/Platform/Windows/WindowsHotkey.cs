using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace CircadianLight.App.Platform.Windows;

/// <summary>Ctrl+Alt+P, system-wide: registered on a thread of its own, whose message loop calls back on each press.</summary>
[SupportedOSPlatform("windows")]
internal sealed class WindowsHotkey : IDisposable
{
    private const int Id = 1;
    private const uint ModAlt = 0x1, ModControl = 0x2, ModNoRepeat = 0x4000, HotkeyMessage = 0x0312, QuitMessage = 0x0012;
    private readonly uint _thread;

    /// <summary>False when another app holds the keys.</summary>
    public bool Registered { get; }

    public WindowsHotkey(Action pressed)
    {
        using var ready = new ManualResetEventSlim();
        bool registered = false;
        uint threadId = 0;
        new Thread(() =>
        {
            threadId = GetCurrentThreadId();
            registered = RegisterHotKey(0, Id, ModControl | ModAlt | ModNoRepeat, 'P');
            ready.Set();
            if (!registered) return;
            while (GetMessage(out var message, 0, 0, 0) > 0)
                if (message.Message == HotkeyMessage) pressed();
            UnregisterHotKey(0, Id);
        }) { IsBackground = true, Name = "Hotkey" }.Start();
        ready.Wait();
        (_thread, Registered) = (threadId, registered);
    }

    public void Dispose()
    {
        if (Registered) PostThreadMessage(_thread, QuitMessage, 0, 0);
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct Msg
    {
        public nint Window;
        public uint Message;
        public nuint WParam;
        public nint LParam;
        public uint Time;
        public int X, Y;
        public uint Private;
    }

    [DllImport("kernel32.dll")] private static extern uint GetCurrentThreadId();
    [DllImport("user32.dll")] private static extern bool RegisterHotKey(nint window, int id, uint modifiers, uint key);
    [DllImport("user32.dll")] private static extern bool UnregisterHotKey(nint window, int id);
    [DllImport("user32.dll")] private static extern int GetMessage(out Msg message, nint window, uint min, uint max);
    [DllImport("user32.dll")] private static extern bool PostThreadMessage(uint thread, uint message, nuint wParam, nint lParam);
}
