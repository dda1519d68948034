using System;

/// <summary>
/// A calendar date and time of day (UTC) kept as plain numbers, as catalog custom data and the event
/// tables give them.
/// </summary>
[Serializable]
public class customDate
{
    public int year = 1970;
    public int month = 1;
    public int day = 1;
    public int hour;
    public int minute;
    public int second;

    public customDate()
    {
    }

    public customDate(int _year, int _month, int _day, int _hour, int _minute, int _second)
    {
        year = _year;
        month = _month;
        day = _day;
        hour = _hour;
        minute = _minute;
        second = _second;
    }

    public DateTime ToDateTime()
    {
        return new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
    }

    /// <summary>
    /// Local month, day and hour, e.g. "05/08 14:00".
    /// </summary>
    public string getDateAsFormatMonthDayHour()
    {
        return ToDateTime().ToLocalTime().ToString("MM/dd HH:00");
    }

    public static bool hasExpired(customDate expirationDate)
    {
        return DateTime.UtcNow >= expirationDate.ToDateTime();
    }

    /// <summary>
    /// Time left until the date, zero once it has passed.
    /// </summary>
    public static void timeRemaining(customDate expirationDate, ref TimeSpan remaining)
    {
        remaining = expirationDate.ToDateTime() - DateTime.UtcNow;
        if (remaining < TimeSpan.Zero)
            remaining = TimeSpan.Zero;
    }
}
