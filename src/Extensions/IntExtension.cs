/*
 * Int extension methods that turn a count of units into a TimeSpan; for example, 5.ToSeconds() is
 * the five-second span that ProcessHelper.Kill waits.
 */
using System;

namespace Plugin.App.Extensions;

public static class IntExtension
{
    public static TimeSpan ToMilliseconds(this int value)
    {
        return TimeSpan.FromMilliseconds(value);
    }

    public static TimeSpan ToSeconds(this int value)
    {
        return TimeSpan.FromSeconds(value);
    }

    public static TimeSpan ToMinutes(this int value)
    {
        return TimeSpan.FromMinutes(value);
    }

    public static TimeSpan ToHours(this int value)
    {
        return TimeSpan.FromHours(value);
    }

    public static TimeSpan ToDays(this int value)
    {
        return TimeSpan.FromDays(value);
    }

    /// <summary>
    /// Weeks, months and years are fixed day counts of 7, 30 and 365, so 2.ToMonths() is 60 days
    /// whatever the calendar month.
    /// </summary>
    public static TimeSpan ToWeeks(this int value)
    {
        return TimeSpan.FromDays(7 * value);
    }

    public static TimeSpan ToMonths(this int value)
    {
        return TimeSpan.FromDays(30 * value);
    }

    public static TimeSpan ToYears(this int value)
    {
        return TimeSpan.FromDays(365 * value);
    }
}
