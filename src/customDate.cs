using System;

/// <summary>
/// A calendar date and time of day (UTC) built from numbers, as catalog custom data gives them for
/// expiring bundles.
/// </summary>
public class customDate
{
    public DateTime date;

    public customDate(int year, int month, int day, int hour, int minute, int second)
    {
        date = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
    }

    public static bool hasExpired(customDate expirationDate)
    {
        return DateTime.UtcNow >= expirationDate.date;
    }

    /// <summary>
    /// Time left until the date, zero once it has passed.
    /// </summary>
    public static void timeRemaining(customDate expirationDate, ref TimeSpan remaining)
    {
        remaining = expirationDate.date - DateTime.UtcNow;
        if (remaining < TimeSpan.Zero)
            remaining = TimeSpan.Zero;
    }
}
