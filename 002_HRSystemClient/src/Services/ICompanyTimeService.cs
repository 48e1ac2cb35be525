namespace HRSystem.Client.Services;

/// <summary>
/// Tenant-aware "now" for date filters, report ranges, and attendance calendars.
/// </summary>
public interface ICompanyTimeService
{
    TimeZoneInfo CurrentZone { get; }

    string ConfiguredId { get; }

    event EventHandler? TimeZoneChanged;

    void SetTimeZone(string timeZoneId);

    /// <summary>
    /// Resolve takes any zone id, separate from SetTimeZone, which changes the configured one.
    /// </summary>
    TimeZoneInfo Resolve(string timeZoneId);

    /// <summary>Current instant expressed in the tenant zone.</summary>
    DateTime Now { get; }

    DateTime UtcNow { get; }

    /// <summary>
    /// Converts between UTC and the tenant zone.
    /// </summary>
    DateTime ToCompanyTime(DateTime value);

    DateTime ToUtc(DateTime value);
}
