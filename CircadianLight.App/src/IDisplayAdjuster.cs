using CircadianLight.Core;

namespace CircadianLight.App;

/// <summary>Sets the colour of every display through the system's gamma ramps.</summary>
internal interface IDisplayAdjuster
{
    /// <summary>Steers each display toward <paramref name="target"/>, as far as it will go, and says how far that was.</summary>
    IReadOnlyList<DisplayResult> Apply(Target target);

    /// <summary>Puts every display back to normal colours.</summary>
    void Restore();
}
