namespace CircadianLight.Core;

/// <summary>Sunrise and sunset, from the NOAA solar position formulas.</summary>
public static class Sun
{
    /// <summary>Sunrise and sunset on <paramref name="day"/> at the place, as local clock times for <paramref name="utcOffset"/>; null where the sun neither rises nor sets that day (polar day or night).</summary>
    public static (TimeOnly Sunrise, TimeOnly Sunset)? Times(DateOnly day, double latitude, double longitude, TimeSpan utcOffset)
    {
        // The fractional year at local noon, in radians.
        var g = 2 * Math.PI / 365 * (day.DayOfYear - 1 - utcOffset.TotalHours / 24);
        var equationOfTime = 229.18 * (0.000075 + 0.001868 * Math.Cos(g) - 0.032077 * Math.Sin(g) - 0.014615 * Math.Cos(2 * g) - 0.040849 * Math.Sin(2 * g));
        var declination = 0.006918 - 0.399912 * Math.Cos(g) + 0.070257 * Math.Sin(g) - 0.006758 * Math.Cos(2 * g)
                          + 0.000907 * Math.Sin(2 * g) - 0.002697 * Math.Cos(3 * g) + 0.00148 * Math.Sin(3 * g);
        var lat = latitude * Math.PI / 180;
        // The sun's centre 0.833° below the horizon: refraction plus its radius.
        var cosHourAngle = Math.Cos(90.833 * Math.PI / 180) / (Math.Cos(lat) * Math.Cos(declination)) - Math.Tan(lat) * Math.Tan(declination);
        if (cosHourAngle is < -1 or > 1) return null;
        var hourAngle = Math.Acos(cosHourAngle) * 180 / Math.PI;
        return (Local(720 - 4 * (longitude + hourAngle) - equationOfTime), Local(720 - 4 * (longitude - hourAngle) - equationOfTime));

        TimeOnly Local(double utcMinutes) => TimeOnly.FromTimeSpan(TimeSpan.FromMinutes(((utcMinutes + utcOffset.TotalMinutes) % 1440 + 1440) % 1440));
    }
}
