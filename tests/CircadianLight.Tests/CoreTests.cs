/*
 * Tests the core schedule logic: the colour and brightness curve over a day, weekday and weekend
 * times, gradual moves to new times, validation messages, nudge timing, white points, sun times,
 * time-zone places and profiles. Each test builds a Schedule and passes it, with fixed local
 * DateTimes, to static Curve methods or to a NudgeScheduler. A NudgeScheduler keeps state across
 * Tick calls, so the order of ticks within a test is part of what it checks.
 */
using CircadianLight.Core;

namespace CircadianLight.Tests;

public class CoreTests
{
    /// <summary>
    /// 21 December 2026 is a Monday, so AddDays(4) is Friday and AddDays(5) is Saturday.
    /// </summary>
    static readonly DateOnly Monday = new(2026, 12, 21);
    static DateTime On(DateOnly day, int hour, int minute = 0) => day.ToDateTime(new TimeOnly(hour, minute));
    /// <summary>
    /// Compares both values to six decimal places, so small floating error from the curve's
    /// interpolation does not fail a test.
    /// </summary>
    static void Near(double kelvin, double brightness, Target t)
    {
        Assert.Equal(kelvin, t.Kelvin, 6);
        Assert.Equal(brightness, t.Brightness, 6);
    }

    [Fact]
    public void Curve_follows_the_day_from_wake_to_night()
    {
        var s = new Schedule();
        Near(6500, 1.0, Curve.At(s, On(Monday, 12)));
        Near(4000, 1.0, Curve.At(s, On(Monday, 20)));
        // Bedtime itself is 2700 K at 0.9. An hour later the night values apply, and they hold
        // into the small hours of the next day.
        Near(2700, 0.9, Curve.At(s, On(Monday, 22, 30)));
        Near(1900, 0.8, Curve.At(s, On(Monday, 23, 30)));
        Near(1900, 0.8, Curve.At(s, On(Monday.AddDays(1), 3)));
        // Half an hour before bed, the values are on a ramp between the evening and bedtime
        // values, so only the range is checked.
        var ramp = Curve.At(s, On(Monday, 22, 0));
        Assert.InRange(ramp.Kelvin, 2700, 4000);
    }

    [Fact]
    public void Curve_starts_the_evening_at_sunset_no_earlier_than_six_hours_before_bed()
    {
        var s = new Schedule();
        // With sunset at 16:00, the evening has begun by 17:45. With sunset at 14:00, 16:15 is
        // still day, because the evening starts no earlier than 22:30 minus 6 hours, which is
        // 16:30.
        Assert.Equal(6500, Curve.At(s, On(Monday, 17, 45)).Kelvin);
        Assert.Equal(4000, Curve.At(s, On(Monday, 17, 45), sunset: new TimeOnly(16, 0)).Kelvin);
        Assert.Equal(6500, Curve.At(s, On(Monday, 16, 15), sunset: new TimeOnly(14, 0)).Kelvin);
    }

    [Fact]
    public void Weekend_times_apply_to_weekend_mornings_and_friday_and_saturday_nights()
    {
        var s = new Schedule { WeekendWake = new(9, 0), WeekendBed = new(23, 30) };
        // Friday keeps the weekday wake time but takes the weekend bedtime. Sunday takes the
        // weekend wake time but the weekday bedtime, because Monday follows.
        Assert.Equal((new TimeOnly(6, 30), new TimeOnly(22, 30)), s.TimesOn(Monday));
        Assert.Equal((new TimeOnly(6, 30), new TimeOnly(23, 30)), s.TimesOn(Monday.AddDays(4)));
        Assert.Equal((new TimeOnly(9, 0), new TimeOnly(23, 30)), s.TimesOn(Monday.AddDays(5)));
        Assert.Equal((new TimeOnly(9, 0), new TimeOnly(22, 30)), s.TimesOn(Monday.AddDays(6)));
        // Saturday 07:00 still belongs to Friday's day, more than 24 hours after its wake: night.
        Near(1900, 0.8, Curve.At(s, On(Monday.AddDays(5), 7)));
        Assert.True(Curve.IsAsleep(s, On(Monday.AddDays(5), 7)));
        // From Friday 23:00, the next wake is Saturday at the weekend time of 09:00, not the
        // weekday 06:30.
        Assert.Equal(On(Monday.AddDays(5), 9), Curve.NextWake(s, On(Monday.AddDays(4), 23)));
    }

    [Fact]
    public void Schedule_problems_name_what_cannot_be_saved()
    {
        // Problem returns null for a valid schedule and otherwise the first message. A wake at
        // 06:30 and a bed at 12:00 are only 5.5 hours apart. A bed at 04:00 leaves 2.5 hours
        // before waking.
        Assert.Null(new Schedule().Problem());
        Assert.Equal("Wake and bed times must be at least 8 hours apart.", new Schedule { Bed = new(12, 0) }.Problem());
        Assert.Equal("Allow at least 4 hours between bedtime and waking.", new Schedule { Bed = new(4, 0) }.Problem());
        Assert.StartsWith("Weekend times: ", new Schedule { WeekendWake = new(20, 0) }.Problem());
        // The move's new times of 06:30 and 10:00 break the same gap rule, and the message carries
        // a prefix naming the new times.
        Assert.StartsWith("New times: ", new Schedule { Move = new(Monday, new(6, 30), new(22, 30), new(6, 30), new(10, 0), 60) }.Problem());
        Assert.Equal("Move by 15 to 180 minutes a day.", new Schedule { Move = new(Monday, new(6, 30), new(22, 30), new(7, 30), new(23, 30), 10) }.Problem());
        Assert.Equal("Colour temperatures must be 1700–6500 K.", new Schedule { NightKelvin = 1000 }.Problem());
        Assert.StartsWith("Brightness must be", new Schedule { NightBrightness = 0.1 }.Problem());
    }

    [Fact]
    public void Move_plan_steps_each_day_the_short_way_round_and_ends_on_the_new_times()
    {
        // Bed moves 120 minutes forward across midnight rather than 22 hours back, so it takes two
        // 60-minute days. Wake's 30 minutes is spread over the same two days, 15 minutes each.
        var move = new MovePlan(Monday, new(6, 30), new(22, 30), new(6, 0), new(0, 30), 60);
        Assert.Equal((new TimeOnly(6, 15), new TimeOnly(23, 30)), move.TimesOn(Monday));
        Assert.Equal((new TimeOnly(6, 0), new TimeOnly(0, 30)), move.TimesOn(Monday.AddDays(1)));
        Assert.Equal(Monday.AddDays(1), move.FinishDate);
        Assert.False(move.IsComplete(Monday));
        Assert.True(move.IsComplete(Monday.AddDays(1)));
        Assert.Equal(move.TimesOn(Monday), new Schedule { Move = move }.TimesOn(Monday));
    }

    [Fact]
    public void Daily_nudges_come_once_in_their_window()
    {
        var nudges = new NudgeScheduler();
        var n = new NudgeSettings { MorningDaylight = true };
        var s = new Schedule();
        // At 06:35, five minutes after waking, it is too early for the morning nudge. At 06:50 it
        // comes, and it does not repeat at 06:55.
        Assert.Null(nudges.Tick(On(Monday, 6, 35), s, n, TimeSpan.Zero, quiet: false));
        Assert.Equal(NudgeKind.MorningDaylight, nudges.Tick(On(Monday, 6, 50), s, n, TimeSpan.Zero, quiet: false));
        Assert.Null(nudges.Tick(On(Monday, 6, 55), s, n, TimeSpan.Zero, quiet: false));
        // A quiet tick gives nothing but does not use up the wind-down nudge, which still comes a
        // minute later.
        Assert.Null(nudges.Tick(On(Monday, 21, 30), s, n, TimeSpan.Zero, quiet: true));
        Assert.Equal(NudgeKind.WindDown, nudges.Tick(On(Monday, 21, 31), s, n, TimeSpan.Zero, quiet: false));
        Assert.Equal(NudgeKind.MorningDaylight, nudges.Tick(On(Monday.AddDays(1), 6, 50), s, n, TimeSpan.Zero, quiet: false));
    }

    [Fact]
    public void Interval_nudges_count_time_at_the_computer_and_a_break_resets_eyes()
    {
        var s = new Schedule();
        var n = new NudgeSettings { EyeFocus = new(true, 15) };
        var busy = new NudgeScheduler();
        foreach (var m in new[] { 0, 5, 10 }) Assert.Null(busy.Tick(On(Monday, 9, m), s, n, TimeSpan.Zero, false));
        // Ticks five minutes apart add up to 15 minutes at the computer, which reaches the
        // EyeFocus interval.
        Assert.Equal(NudgeKind.EyeFocus, busy.Tick(On(Monday, 9, 15), s, n, TimeSpan.Zero, false));

        var rested = new NudgeScheduler();
        foreach (var m in new[] { 0, 5 }) rested.Tick(On(Monday, 9, m), s, n, TimeSpan.Zero, false);
        // Six minutes idle counts as a break and resets the count, so 09:15 brings no nudge.
        Assert.Null(rested.Tick(On(Monday, 9, 10), s, n, TimeSpan.FromMinutes(6), false));
        Assert.Null(rested.Tick(On(Monday, 9, 15), s, n, TimeSpan.Zero, false));

        // A jump of the clock counts five minutes at most.
        var jumped = new NudgeScheduler();
        jumped.Tick(On(Monday, 9, 0), s, n, TimeSpan.Zero, false);
        Assert.Null(jumped.Tick(On(Monday, 11, 0), s, n, TimeSpan.Zero, false));
        // A first tick at 23:30, after the 22:30 bed, gives no wind-down nudge.
        Assert.Null(new NudgeScheduler().Tick(On(Monday, 23, 30), s, n with { WindDown = true }, TimeSpan.Zero, false));
    }

    [Fact]
    public void White_point_is_neutral_at_6500K_and_warm_below_clamped_at_1700K()
    {
        var neutral = 6500.0.ToWhitePoint();
        Assert.Equal(1, neutral.R, 9); Assert.Equal(1, neutral.G, 9); Assert.Equal(1, neutral.B, 9);
        // A warm point keeps red at full and dims blue more than green.
        var warm = new Target(2700, 1).WhitePoint;
        Assert.Equal(1, warm.R, 9);
        Assert.True(warm.G < 1 && warm.B < warm.G);
        Assert.Equal(1700.0.ToWhitePoint(), 1000.0.ToWhitePoint());
        // Scaled blends from neutral toward the point: 0 gives neutral, and 0.5 gives each channel
        // halfway, so B becomes (1 + B) / 2.
        Assert.Equal(WhitePoint.Neutral, warm.Scaled(0));
        Assert.Equal((1 + warm.B) / 2, warm.Scaled(0.5).B, 9);
    }

    [Fact]
    public void Sun_times_are_local_and_null_where_the_sun_neither_rises_nor_sets()
    {
        // Southern summer at UTC+11. Each window allows a few minutes either side of the expected
        // time.
        var (rise, set) = Sun.Times(new DateOnly(2026, 12, 23), -37.81, 144.96, TimeSpan.FromHours(11))!.Value;
        Assert.InRange(rise, new TimeOnly(5, 50), new TimeOnly(6, 2));
        Assert.InRange(set, new TimeOnly(20, 37), new TimeOnly(20, 49));
        var (riseUtc, _) = Sun.Times(new DateOnly(2026, 3, 20), 51.5, 0, TimeSpan.Zero)!.Value;
        Assert.InRange(riseUtc, new TimeOnly(5, 58), new TimeOnly(6, 10));
        // At latitude 69.65 the December polar night and the June midnight sun both give null.
        Assert.Null(Sun.Times(new DateOnly(2026, 12, 21), 69.65, 18.96, TimeSpan.FromHours(1)));
        Assert.Null(Sun.Times(new DateOnly(2026, 6, 21), 69.65, 18.96, TimeSpan.FromHours(2)));
    }

    [Fact]
    public void Places_come_from_the_zone_table_with_aliases_folded()
    {
        // Lookup ignores case and folds alias zone ids onto their canonical place. A zone with no
        // place, such as Etc/UTC, gives null.
        Assert.Equal("New York", TimeZonePlaces.ForIana("us/eastern").Name);
        Assert.Null(TimeZonePlaces.ForIana("Etc/UTC"));
        Assert.Equal("Melbourne", TimeZonePlaces.For(TimeZoneInfo.FindSystemTimeZoneById("Australia/Melbourne")).Name);
        Assert.Equal("Melbourne", TimeZonePlaces.Nearest(-37.7, 145.1).Name);
        // A quarter of the equator is about 10007.5, which is kilometres on a sphere of radius
        // about 6371.
        Assert.Equal(10007.5, TimeZonePlaces.Distance(0, 0, 0, 90), 0);
        // The cities are kept in ordinal order by name, and each name appears once.
        Assert.Equal(Place.Cities.Select(p => p.Name).Order(StringComparer.Ordinal), Place.Cities.Select(p => p.Name));
        Assert.Single(Place.Cities, p => p.Name == "Sydney");
        Assert.Equal("Sydney", Place.Cities.First(p => p.Name == "Sydney").ToString());
    }

    [Fact]
    public void Profiles_match_their_colours_and_apply_them()
    {
        // Matching compares only the profile's settings, so a changed wake time still matches
        // Standard, but a changed night temperature does not.
        Assert.Equal("Standard", Profile.Matching(new Schedule { Wake = new(8, 0) })?.Name);
        var custom = new Schedule { NightKelvin = 2000 };
        Assert.Null(Profile.Matching(custom));
        // There is exactly one built-in profile. Applying it restores every value the default
        // Schedule has, including the profile name.
        var standard = Profile.BuiltIn.Single().ApplyTo(custom with { Profile = "Custom" });
        Assert.Equal(new Schedule(), standard);
    }
}
