namespace CircadianLight.App;

/// <summary>What the system says of the app in front, the user's idleness, its own night mode and starting at sign-in.</summary>
internal interface ISystemWatch
{
    /// <summary>The name of the app in front, or null when there is none to tell.</summary>
    string? ForegroundApp();

    bool ForegroundIsFullScreen();

    /// <summary>Time since the last keyboard or mouse input.</summary>
    TimeSpan IdleTime();

    /// <summary>Whether the system's own night mode is on; null where it can't be told.</summary>
    bool? OsNightModeOn();

    bool StartsAtLogin { get; set; }
}
