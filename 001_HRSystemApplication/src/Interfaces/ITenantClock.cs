/*
 * Gives tenant-local time, date and zone, plus the last requested zone id and whether resolution
 * fell back to UTC.
 */
namespace HRSystem.Application.Interfaces;

public interface ITenantClock
{
    Task<TimeZoneInfo> GetTimeZoneAsync();
    Task<DateTime> GetLocalNowAsync();
    Task<DateOnly> GetLocalTodayAsync();
    Task<TimeSpan> GetLocalTimeOfDayAsync();
    string? LastRequestedTimeZoneId { get; }
    bool LastResolveUsedUtcFallback { get; }
}
