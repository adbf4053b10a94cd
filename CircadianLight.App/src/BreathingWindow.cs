/*
 * Runs the one-minute breathing exercise in a centred card, bringing an already open one forward
 * instead of opening another. A 33 ms DispatcherTimer recomputes the circle size and label from
 * the wall-clock time since the start, so a late tick never shifts the rhythm. Escape, a click or
 * the end of the last round closes the window, and closing stops the timer and clears Current.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

namespace CircadianLight.App;

/// <summary>
/// The breathing bubble: a circle that swells on the inhale and settles on the exhale,
/// 4 seconds in and 6 out. It runs a minute and stops.
/// </summary>
internal static class BreathingWindow
{
    public static Window? Current { get; private set; }

    /// <summary>
    /// Six rounds of 4 plus 6 seconds make the 60-second run.
    /// </summary>
    private const double In = 4, Out = 6, Rounds = 6;
    private const double Small = 40, Large = 180;

    public static void Show()
    {
        if (Current is { } existing)
        {
            existing.Activate();
            return;
        }

        var circle = new Ellipse { Fill = Card.Warm, Width = Small, Height = Small, Opacity = 0.9 };
        var stage = new Grid { Width = Large + 40, Height = Large + 40, Children = { circle } };
        circle.HorizontalAlignment = HorizontalAlignment.Center;
        circle.VerticalAlignment = VerticalAlignment.Center;
        var label = new TextBlock { FontSize = 18, Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center };
        var stop = new TextBlock { Text = "Esc or click to stop", FontSize = 12, Foreground = Brushes.White, Opacity = 0.5, HorizontalAlignment = HorizontalAlignment.Center };
        var window = Card.Window(new StackPanel { Spacing = 12, Children = { stage, label, stop } }, 280);
        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;

        var started = DateTime.Now;
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(33) };
        timer.Tick += (_, _) =>
        {
            var elapsed = (DateTime.Now - started).TotalSeconds;
            if (elapsed >= Rounds * (In + Out))
            {
                window.Close();
                return;
            }
            var t = elapsed % (In + Out);
            var inhaling = t < In;
            // Phase climbs from 0 to 1 over the inhale and falls back to 0 over the exhale; at t =
            // 7 it is 1 - 3/6 = 0.5.
            var phase = inhaling ? t / In : 1 - (t - In) / Out;
            // Smoothstep easing keeps 0.5 at 0.5 but turns 0.25 into 0.15625, so the circle starts
            // and stops each breath gently.
            phase = phase * phase * (3 - 2 * phase);
            // The diameter spans 40 to 180, so a phase of 0.5 gives 110.
            circle.Width = circle.Height = Small + (Large - Small) * phase;
            label.Text = inhaling ? "Breathe in" : "Breathe out";
        };
        window.KeyDown += (_, e) => { if (e.Key == Key.Escape) window.Close(); };
        window.PointerPressed += (_, _) => window.Close();
        window.Closed += (_, _) => { timer.Stop(); Current = null; };

        Current = window;
        window.Show();
        window.Activate();
        timer.Start();
    }
}
