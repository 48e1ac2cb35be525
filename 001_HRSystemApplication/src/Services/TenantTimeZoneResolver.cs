/*
 * Turns a tenant's stored time zone id into a TimeZoneInfo. A blank id means UTC, and an id that
 * is unknown or invalid on this host falls back to UTC.
 */
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

public static class TenantTimeZoneResolver
{
    /// <summary>
    /// requestedId returns the trimmed id, or "UTC" when it is blank. usedFallback is true only
    /// when the lookup threw and UTC was used in its place.
    /// </summary>
    public static TimeZoneInfo Resolve(string? timeZoneId, out bool usedFallback, out string requestedId, ILogger? logger = null)
    {
        requestedId = string.IsNullOrWhiteSpace(timeZoneId) ? "UTC" : timeZoneId.Trim();
        usedFallback = false;

        // Any casing of "UTC" returns early without a system lookup. Exceptions other than the two
        // caught below reach the caller.
        if (string.Equals(requestedId, "UTC", StringComparison.OrdinalIgnoreCase))
            return TimeZoneInfo.Utc;

        try
        {
            return TimeZoneInfo.FindSystemTimeZoneById(requestedId);
        }
        catch (Exception ex) when (ex is TimeZoneNotFoundException or InvalidTimeZoneException)
        {
            usedFallback = true;
            logger?.LogWarning(
                ex,
                "Invalid or unknown tenant timezone '{TimeZoneId}'. Falling back to UTC. Update CompanyProfile.TimeZone to a valid IANA or Windows timezone id.",
                requestedId);
            return TimeZoneInfo.Utc;
        }
    }
}
