/*
 * Runs one filtered, paged search over audit log entries and turns each matching row into an
 * AuditLogDto. GetAsync starts from the repository's queryable and adds filters for free text,
 * module, user and date range. It counts the filtered rows, then sorts newest first, takes one
 * page and projects each row. The two static helpers derive the display name and the initials for
 * each row during that projection. Errors are logged and rethrown rather than returned as a failed
 * Result.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

public class AuditLogQueryService : IAuditLogQueryService
{
    private readonly IAuditLogRepository _auditLogRepository;
    private readonly ILogger<AuditLogQueryService> _logger;

    public AuditLogQueryService(
        IAuditLogRepository auditLogRepository,
        ILogger<AuditLogQueryService> logger)
    {
        _auditLogRepository = auditLogRepository;
        _logger = logger;
    }

    public async Task<Result<PagedResult<AuditLogDto>>> GetAsync(AuditLogQueryRequest request)
    {
        _logger.LogInformation("Querying audit logs: Page {Page}, Size {Size}", request.Page, request.PageSize);

        try
        {
            var query = await _auditLogRepository.GetQueryableAsync();

            if (!string.IsNullOrWhiteSpace(request.SearchText))
            {
                // The search text is lowercased here and each column is lowercased inside the
                // query, so matching ignores case; a row matches when any one of the four fields
                // contains the text.
                var q = request.SearchText.ToLowerInvariant();
                query = query.Where(a =>
                    a.Action.ToLower().Contains(q) ||
                    a.Entity.ToLower().Contains(q) ||
                    (a.Details != null && a.Details.ToLower().Contains(q)) ||
                    (a.User != null && a.User.Email != null && a.User.Email.ToLower().Contains(q)));
            }

            // "All", empty or whitespace means no module filter; any other value must equal Entity
            // exactly, with case kept.
            if (!string.IsNullOrWhiteSpace(request.Module) && request.Module != "All")
            {
                query = query.Where(a => a.Entity == request.Module);
            }

            if (request.UserId.HasValue)
            {
                query = query.Where(a => a.UserId == request.UserId.Value);
            }

            // The window is measured from UtcNow. "Today" matches the same UTC calendar date, and
            // "Last 7 days" is a rolling window back to now minus 168 hours. An unrecognised label
            // leaves the query unfiltered.
            if (!string.IsNullOrWhiteSpace(request.DateRange) && request.DateRange != "All")
            {
                var now = DateTime.UtcNow;
                query = request.DateRange switch
                {
                    "Today" => query.Where(a => a.Timestamp.Date == now.Date),
                    "Last 7 days" => query.Where(a => a.Timestamp >= now.AddDays(-7)),
                    "Last 30 days" => query.Where(a => a.Timestamp >= now.AddDays(-30)),
                    _ => query
                };
            }

            // The count is taken before Skip and Take, so it is the total of all filtered rows,
            // which PagedResult needs to work out the number of pages.
            var totalCount = query.Count();

            var items = query
                .OrderByDescending(a => a.Timestamp)
                .Skip((request.Page - 1) * request.PageSize)
                .Take(request.PageSize)
                .Select(a => new AuditLogDto(
                    a.Id,
                    a.Timestamp,
                    a.Action,
                    a.Entity,
                    a.EntityId,
                    a.Details,
                    a.IpAddress,
                    a.UserAgent,
                    a.UserId,
                    GetUserDisplayName(a.User),
                    GetInitials(GetUserDisplayName(a.User))
                ))
                .ToList();

            var paged = new PagedResult<AuditLogDto>(items, totalCount, request.Page, request.PageSize);
            return Result<PagedResult<AuditLogDto>>.Success(paged);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error querying audit logs");
            throw;
        }
    }

    /// <summary>
    /// The employee's first and last names win over the email; with no user the result is
    /// "Unknown". An employee whose names are both empty yields an empty string rather than the
    /// email.
    /// </summary>
    private static string GetUserDisplayName(Domain.Entities.User? user)
    {
        if (user?.Employee != null)
        {
            return $"{user.Employee.FirstName} {user.Employee.LastName}".Trim();
        }
        return user?.Email ?? "Unknown";
    }

    /// <summary>
    /// Two or more words give the first letter of the first and last words ("First Middle Last"
    /// gives "FL"). One word gives up to its first two letters ("Unknown" gives "UN"). Blank input
    /// gives null.
    /// </summary>
    private static string? GetInitials(string fullName)
    {
        if (string.IsNullOrWhiteSpace(fullName)) return null;
        var parts = fullName.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return null;
        if (parts.Length == 1) return parts[0][..Math.Min(2, parts[0].Length)].ToUpperInvariant();
        return string.Concat(parts[0][0], parts[^1][0]).ToUpperInvariant();
    }
}
