using System.Text.Json;
using CircadianLight.Core;

namespace CircadianLight.App;

/// <summary>Everything the user sets, kept as JSON in settings.json in the app folder.</summary>
internal sealed class Settings
{
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

    public Schedule Schedule { get; set; } = new();

    /// <summary>Colours stay normal until then.</summary>
    public DateTime? PausedUntil { get; set; }

    /// <summary>Apps in front of which the colours go back to normal, one name or part of one each.</summary>
    public List<string> PauseForApps { get; set; } = [];

    public NudgeSettings Nudges { get; set; } = new();

    /// <summary>Ctrl+Alt+P pauses for an hour, and resumes (Windows).</summary>
    public bool PauseHotkey { get; set; } = true;

    public bool CheckForUpdates { get; set; } = true;

    public DateTime? LastUpdateCheck { get; set; }

    /// <summary>Whether <paramref name="app"/> in front backs the colours off: a line of the list is part of its name, case aside.</summary>
    public bool PausesFor(string? app) =>
        app is not null && PauseForApps.Any(line => app.Contains(line, StringComparison.OrdinalIgnoreCase));

    /// <summary>The settings in <paramref name="path"/>; the defaults when it is missing or can't be read.</summary>
    public static Settings Load(string path)
    {
        try
        {
            return JsonSerializer.Deserialize<Settings>(File.ReadAllText(path), Json) ?? new();
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException)
        {
            if (e is not FileNotFoundException and not DirectoryNotFoundException)
                Log.Write("Settings unreadable, using defaults: " + e.Message);
            return new();
        }
    }

    public void Save(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(this, Json));
    }
}
