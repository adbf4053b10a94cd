/*
 * Shows one short message window at a time in the bottom-right corner. Each Show closes any toast
 * still open and builds a borderless, topmost window sized to its text. The window is positioned
 * once it opens and closes itself after 3.5 seconds, or 6 for warnings. _current tracks the newest
 * toast so that a later call can replace it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using CircadianLight.Core;

namespace CircadianLight.App;

/// Bottom-right confirmation toast: a borderless window with a transparent background holding a rounded box, green, or red for warnings.
internal static class Toast
{
    /// <summary>
    /// The newest toast, or null once its own timer has closed it.
    /// </summary>
    private static Window? _current;

    public static void Show(string message, bool warn = false)
    {
        _current?.Close();
        var window = new Window
        {
            WindowDecorations = WindowDecorations.None, Topmost = true, ShowInTaskbar = false,
            ShowActivated = false, CanResize = false, SizeToContent = SizeToContent.WidthAndHeight,
            Background = Brushes.Transparent,
            TransparencyLevelHint = [WindowTransparencyLevel.Transparent],
            Content = new Border
            {
                Background = new SolidColorBrush(Color.Parse(warn ? "#B3261E" : "#256D3B")),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(16, 10), MaxWidth = 380,   // caps width; long messages wrap instead of going off-screen
                Child = new TextBlock
                {
                    Text = message, Foreground = Brushes.White,
                    TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center,
                },
            },
        };
        // Placement waits for Opened, after Show, when the window has its content-derived size.
        window.Opened += (_, _) => NudgeWindow.PlaceBottomRight(window);
        _current = window;
        window.Show();
        // Every timer closes its own window but clears _current only if it still points there. For
        // example, if toast A is replaced by B after 1 s, A's timer at 3.5 s leaves _current on B.
        DispatcherTimer.RunOnce(() => { window.Close(); if (_current == window) _current = null; },
                                TimeSpan.FromSeconds(warn ? 6 : 3.5));
    }
}
