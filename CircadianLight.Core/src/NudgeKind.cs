namespace CircadianLight.Core;

/// <summary>The nudges: four that fall at a point on the day, then the ones kept on a clock.</summary>
public enum NudgeKind
{
    MorningDaylight,
    CoffeeStart,
    CoffeeCutoff,
    WindDown,
    EyeFocus,
    Breathe,
    Walk,
    Water,
    Posture,
    Gratitude,
}
