/*
 * Reads paged audit log entries with optional text, module, date range and user filters, and lists
 * audit log users.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

public interface IAuditLogService
{
    /// <summary>
    /// page defaults to 1 and pageSize to 20; dateRange is passed as a string, not as dates.
    /// </summary>
    Task<PagedResult<AuditLogDto>?> GetAuditLogsAsync(
        string? searchText = null,
        string? module = null,
        string? dateRange = null,
        Guid? userId = null,
        int page = 1,
        int pageSize = 20);

    Task<List<AuditLogUserDto>?> GetAuditLogUsersAsync();
}
