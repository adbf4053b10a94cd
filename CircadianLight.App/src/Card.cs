/*
 * Builds the shared look for every small popup: two brushes, a window factory that wraps any
 * content in a rounded dark border inside a transparent frameless window, and text helpers for the
 * title and body lines. The reminder cards and the breathing window are all assembled from these
 * pieces.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace CircadianLight.App;

/// <summary>The window style shared by the nudge cards and the breathing window.</summary>
internal static class Card
{
    /// <summary>
    /// Both brushes are static and shared by every card, and Warm also fills the breathing circle.
    /// </summary>
    public static readonly IBrush Background = new SolidColorBrush(Color.Parse("#1E2848"));
    public static readonly IBrush Warm = new SolidColorBrush(Color.Parse("#F48C3E"));

    /// <summary>A frameless, topmost, transparent window holding a rounded dark card.</summary>
    public static Window Window(Control content, double width) => new()
    {
        WindowDecorations = WindowDecorations.None,
        Topmost = true,
        ShowInTaskbar = false,
        CanResize = false,
        SizeToContent = SizeToContent.Height,
        Width = width,
        Background = Brushes.Transparent,
        TransparencyLevelHint = [WindowTransparencyLevel.Transparent],
        Content = new Border
        {
            Background = Background,
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(20, 16),
            Child = content,
        },
    };

    public static TextBlock Title(string text) => new()
    {
        Text = text,
        FontSize = 17,
        FontWeight = FontWeight.SemiBold,
        Foreground = Brushes.White,
    };

    /// <summary>
    /// Wrapping matters because the caller fixes the window width, so long text makes the card
    /// taller instead of being cut off.
    /// </summary>
    public static TextBlock Body(string text) => new()
    {
        Text = text,
        Foreground = Brushes.White,
        Opacity = 0.85,
        TextWrapping = TextWrapping.Wrap,
    };
}
