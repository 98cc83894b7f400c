using System;

/// <summary>
/// The world's time of day. One game day is one real hour, taken from the real clock so every
/// player sees the same sky, whatever hour it is (12:45 and 00:45 are the same moment of the day).
///
/// The day, in minutes into the hour (the shape SunShadows draws the sun by):
///   57 - 00  dawn: daylight comes up (57 onward counts with the next morning, as -3 to 0),
///   00 - 35  the sun crosses the sky, noon at 17:30,
///   30 - 57  night: daylight has dropped out before the sun is down, as it comes in after dawn.
/// Daylight climbs from 0 at 57 to full at 09, holds, and falls from 18 to 0 at 30; so it is 25%
/// at the top of every hour and 0 at half past.
/// </summary>
public static class GameClock
{
    // Daylight's ramps, in seconds into the hour, with 57 minutes onward taken as negative.
    const float Dawn = -180f;
    const float Dusk = 1800f;
    const float Ramp = 720f;

    /// <summary>Real seconds into the current hour, 0 up to 3600.</summary>
    public static float SecondsIntoHour
    {
        get
        {
            DateTime now = DateTime.Now;
            return now.Minute * 60f + now.Second + now.Millisecond / 1000f;
        }
    }

    /// <summary>How much sun there is, 0 at night up to 1 in the middle of the day.</summary>
    public static float Daylight { get { return DaylightAt(SecondsIntoHour); } }

    public static bool IsDay { get { return Daylight > 0f; } }

    /// <summary>Daylight at that many seconds into the hour.</summary>
    public static float DaylightAt(float seconds)
    {
        // The same wrap SunShadows makes: the last three minutes belong to the coming morning.
        if (seconds >= 3420f) seconds -= 3600f;
        float up = (seconds - Dawn) / Ramp;
        float down = (Dusk - seconds) / Ramp;
        return Math.Max(0f, Math.Min(1f, Math.Min(up, down)));
    }
}
