/*
 * Starts the controller before anything else and, when launched as --shots <folder>, queues a
 * screenshot run on the UI thread that logs any failure and then exits.
 */
using System;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;

namespace CircadianLight.App;

public class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        var controller = new Controller();
        controller.Start();

        // The first argument must be exactly --shots and a second must follow; further arguments
        // are ignored.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop
            && desktop.Args is { Length: >= 2 } && desktop.Args[0] == "--shots")
        {
            var folder = desktop.Args[1];
            // Posting defers the run until this method has returned.
            Dispatcher.UIThread.Post(async () =>
            {
                try { await Shots.Run(controller, folder); }
                catch (Exception ex) { Log.Write($"Screenshots failed: {ex}"); }
                controller.Exit();
            });
        }

        base.OnFrameworkInitializationCompleted();
    }
}
