/*
 * Each call reads the time-zone id from the first CompanyProfile row in the tenant database and
 * resolves it through TenantTimeZoneResolver. The local date and time of day are both derived from
 * GetLocalNowAsync. Every resolution records the requested id and the fallback flag in the two
 * properties, so these reflect the most recent call on this instance.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Application.Services;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace HRSystem.Infrastructure.Services;

/// <summary>
/// Local time in the company's time zone (CompanyProfile.TimeZone, UTC when unset or unknown).
/// </summary>
public class TenantClock : ITenantClock
{
    private readonly TenantDbContext _context;
    private readonly ILogger<TenantClock> _logger;

    public TenantClock(TenantDbContext context, ILogger<TenantClock> logger)
    {
        _context = context;
        _logger = logger;
    }

    public string? LastRequestedTimeZoneId { get; private set; }
    public bool LastResolveUsedUtcFallback { get; private set; }

    public async Task<TimeZoneInfo> GetTimeZoneAsync()
    {
        // With no profile row, a null id goes to the resolver.
        var timeZoneId = await _context.Set<CompanyProfile>().AsNoTracking().Select(p => p.TimeZone).FirstOrDefaultAsync();
        var zone = TenantTimeZoneResolver.Resolve(timeZoneId, out var usedFallback, out var requestedId, _logger);
        LastRequestedTimeZoneId = requestedId;
        LastResolveUsedUtcFallback = usedFallback;
        return zone;
    }

    /// <summary>
    /// Every call queries the database and reads the clock anew, so separate today and time-of-day
    /// calls may straddle midnight.
    /// </summary>
    public async Task<DateTime> GetLocalNowAsync() =>
        TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, await GetTimeZoneAsync());

    public async Task<DateOnly> GetLocalTodayAsync() => DateOnly.FromDateTime(await GetLocalNowAsync());

    public async Task<TimeSpan> GetLocalTimeOfDayAsync() => (await GetLocalNowAsync()).TimeOfDay;
}
