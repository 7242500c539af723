using System;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace AppFrm.Core.EntityFramework;

public class UtcDateTimeConverter : ValueConverter<DateTime?, DateTime?>
{
    /// <summary>
    /// Writes the value as UTC and reads it back marked as UTC; null stays null.
    /// </summary>
    public UtcDateTimeConverter()
        : base(v => v.HasValue ? ConvertToUtc(v.Value) : v, v => v.HasValue ? SpecifyUtc(v.Value) : v)
    {
    }

    /// <summary>
    /// Unspecified dates are rejected instead of guessed, since their offset is unknown.
    /// </summary>
    private static DateTime ConvertToUtc(DateTime date)
    {
        return date.Kind switch
        {
            DateTimeKind.Utc => date,
            DateTimeKind.Local => date.ToUniversalTime(),
            _ => throw new InvalidTimeZoneException($"Unsupported DateTimeKind: {date.Kind}"),
        };
    }

    /// <summary>
    /// Marks a value read back from the database as UTC without shifting the clock time.
    /// </summary>
    private static DateTime SpecifyUtc(DateTime date)
    {
        return DateTime.SpecifyKind(date, DateTimeKind.Utc);
    }
}
