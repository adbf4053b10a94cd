using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

namespace CircadianLight.App;

/// <summary>
/// A tiny message shown in the corner for a few seconds.
/// It flashes away on its own, so it never ends up waiting on someone's desk.
/// </summary>
internal static class Toast
{
    private static Window? _current;

    public static void Show(string message, bool error = false)
    {
        _current?.Close();
        var window = new Window
        {
            WindowDecorations = WindowDecorations.None,
            Topmost = true,
            ShowInTaskbar = false,
            ShowActivated = false,
            CanResize = false,
            SizeToContent = SizeToContent.WidthAndHeight,
            Background = Brushes.Transparent,
            TransparencyLevelHint = [WindowTransparencyLevel.Transparent],
        };
        window.Content = new Border
        {
            Background = new SolidColorBrush(Color.Parse(error ? "#B3261E" : "#256D3B")),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16, 10),
            MaxWidth = 380,
            Child = new TextBlock
            {
                Text = message,
                Foreground = Brushes.White,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center,
            },
        };
        window.Opened += (_, _) => NudgeWindow.PlaceBottomRight(window);
        _current = window;
        window.Show();

        DispatcherTimer.RunOnce(() =>
        {
            window.Close();
            if (ReferenceEquals(_current, window)) _current = null;
        }, TimeSpan.FromSeconds(error ? 6 : 3.5));
    }
}
