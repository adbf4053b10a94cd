/*
 * Shows the reminder cards in the bottom-right corner, one at a time, because each new card first
 * closes whichever window Current points at. Show builds the text and buttons for a NudgeKind,
 * then starts a DispatcherTimer that either counts the eye card down or dismisses the card after a
 * fixed time. ShowCard builds a plainer card from a title, a line of text and caller-supplied
 * actions. Both place the window once it opens and its size is known.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Threading;
using CircadianLight.Core;

namespace CircadianLight.App;

/// <summary>
/// The bottom-right reminder card: dark, warm-toned, auto-dismissing and never activated, so it
/// doesn't take focus from whatever is being typed. The eye card counts down and closes itself;
/// the wind-down and breathe cards offer a breathing minute.
/// </summary>
internal static class NudgeWindow
{
    /// <summary>
    /// Holds the most recently shown card, so the next Show or ShowCard can close it first.
    /// </summary>
    public static Window? Current { get; private set; }

    /// <summary>
    /// Any kind without its own arm, including Gratitude, falls to the default title.
    /// </summary>
    public static string Name(NudgeKind kind) => kind switch
    {
        NudgeKind.MorningDaylight => "Morning daylight",
        NudgeKind.CoffeeStart => "First coffee",
        NudgeKind.CoffeeCutoff => "Last coffee",
        NudgeKind.WindDown => "Wind-down",
        NudgeKind.EyeFocus => "Change focus",
        NudgeKind.Breathe => "Breathe",
        NudgeKind.Walk => "Take a walk",
        NudgeKind.Water => "Drink water",
        NudgeKind.Posture => "Posture and stretch",
        _ => "Gratitude",
    };

    /// <summary>The gratitude prompts rotate in order from a random starting point.</summary>
    private static readonly string[] GratitudePrompts =
    [
        "Think of one thing that's gone well today.",
        "Who helped you recently? A quick thank-you goes a long way.",
        "Name something small you enjoyed today.",
        "What's something you're looking forward to?",
        "Think of someone you're glad is in your life.",
        "What's one thing you've learnt this week?",
        "Look around: notice something you like.",
        "What made you smile recently?",
        "Think of a problem you've solved before. You've got this.",
        "What's something you have now that you once hoped for?",
    ];
    /// <summary>
    /// The start index is picked once per run, and each gratitude card reads the prompt at this
    /// index modulo the length and then increments it. With 10 prompts and a start of 7, successive
    /// cards show prompts 7, 8, 9, 0, 1.
    /// </summary>
    private static int _gratitude = Random.Shared.Next(GratitudePrompts.Length);

    /// <param name="eyeSeconds">the look-away length in seconds, counted down on the eye card</param>
    public static void Show(NudgeKind kind, Action breathe, int eyeSeconds = 5)
    {
        Current?.Close();
        var body = Card.Body(kind switch
        {
            NudgeKind.MorningDaylight => "Get outside for 10 minutes if you can. Daylight early in the day is the clearest signal there is to your body clock.",
            NudgeKind.CoffeeStart => "If you drink coffee or tea, now's a good time for the first one of the day.",
            NudgeKind.CoffeeCutoff => "About 8 hours to bed. Caffeine lingers for hours, so decaf or water from here on leaves it time to wear off.",
            NudgeKind.WindDown => "About 90 minutes to bed. The screen is warming. A good time to wrap up and jot down tomorrow's first job.",
            NudgeKind.EyeFocus => $"Look at something far away, out a window if you can… {eyeSeconds}",
            NudgeKind.Breathe => "A slow minute of breathing?",
            NudgeKind.Walk => "Get up and walk for a few minutes. To the kitchen and back counts.",
            NudgeKind.Water => "Time for a glass of water.",
            NudgeKind.Posture => "Drop your shoulders, sit back in the chair, and roll your neck and wrists.",
            _ => GratitudePrompts[_gratitude++ % GratitudePrompts.Length],
        });
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };

        var panel = new StackPanel
        {
            Spacing = 10,
            Children = { Card.Title(Name(kind)), body, buttons },
        };
        var window = Card.Window(panel, 340);
        window.ShowActivated = false;

        // The wind-down and breathe cards offer a breathing minute.
        if (kind is NudgeKind.WindDown or NudgeKind.Breathe)
        {
            // Closes the card before starting the breathing window, so the two are never on screen
            // together.
            AddButton("Breathe for a minute", () => { window.Close(); breathe(); });
        }
        // Every card gets a dismiss button; only its label changes with the kind.
        AddButton(kind switch { NudgeKind.EyeFocus => "Skip", NudgeKind.Breathe => "Not now", _ => "OK" }, window.Close);

        // Collected so the Closed handler stops whichever timer was started, whether the card
        // closes from a button, the countdown or the auto-dismiss, and no timer keeps ticking
        // against a closed window.
        var timers = new List<DispatcherTimer>();
        window.Closed += (_, _) => timers.ForEach(t => t.Stop());
        if (kind == NudgeKind.EyeFocus)
        {
            // The count is a timer, not a timed wait, so the card stays responsive while it counts down.
            var left = eyeSeconds;
            var tick = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            tick.Tick += (_, _) =>
            {
                // Pre-decrement: with eyeSeconds 5 the card shows 5, then 4, 3, 2, 1 a second
                // apart, and the fifth tick reaches 0 and closes it. A value of 0 or less closes
                // the card on the first tick.
                if (--left > 0)
                {
                    body.Text = $"Look at something far away, out a window if you can… {left}";
                }
                else
                {
                    window.Close();
                }
            };
            timers.Add(tick);
            tick.Start();
        }
        else
        {
            // Other cards dismiss themselves; the gratitude card sooner.
            var dismiss = new DispatcherTimer { Interval = TimeSpan.FromSeconds(kind == NudgeKind.Gratitude ? 30 : 60) };
            dismiss.Tick += (_, _) => window.Close();
            timers.Add(dismiss);
            dismiss.Start();
        }

        // Placement waits for Opened so the height produced by SizeToContent is the one used.
        window.Opened += (_, _) => PlaceBottomRight(window);
        Current = window;
        window.Show();

        void AddButton(string label, Action click)
        {
            var button = new Button { Content = label };
            button.Click += (_, _) => click();
            buttons.Children.Add(button);
        }
    }

    /// <summary>
    /// A small transient card with a title, a line of text and optional actions; each action
    /// closes the card before it runs.
    /// </summary>
    public static void ShowCard(string title, string text, params (string Label, Action? Click)[] actions)
    {
        Current?.Close();
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
        var panel = new StackPanel
        {
            Spacing = 10,
            Children = { Card.Title(title), Card.Body(text), buttons },
        };
        var window = Card.Window(panel, 340);
        window.ShowActivated = false;
        // With no actions the card has no buttons and, having no timer, stays until another card
        // replaces it.
        foreach (var (label, click) in actions)
        {
            var button = new Button { Content = label };
            // A null action only closes the card, so a label with no action works as a dismiss
            // button.
            button.Click += (_, _) => { window.Close(); click?.Invoke(); };
            buttons.Children.Add(button);
        }
        window.Opened += (_, _) => PlaceBottomRight(window);
        Current = window;
        window.Show();
    }

    /// <summary>Place the window in the bottom-right corner of the primary screen's working area.</summary>
    public static void PlaceBottomRight(Window window)
    {
        // Without a primary screen the window is left where the platform put it.
        var screen = window.Screens.Primary;
        if (screen is null)
        {
            return;
        }
        var work = screen.WorkingArea;
        // ClientSize is in device-independent units while WorkingArea is in pixels, so the size is
        // scaled first. At scaling 1.5 a 340-wide card is 510 pixels wide and the margin is 24
        // pixels.
        var size = PixelSize.FromSize(window.ClientSize, screen.Scaling);
        var margin = (int)(16 * screen.Scaling);
        window.Position = new PixelPoint(work.Right - size.Width - margin, work.Bottom - size.Height - margin);
    }
}
