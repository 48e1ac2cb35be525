/*
 * Builds the audit-log query from optional filters and reads one page of entries. It can also
 * fetch the users who appear in the log. Each call is a fresh request through the shared API
 * client.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

/// <summary>
/// The audit log (api/audit-logs) and the users who appear in it.
/// </summary>
public class AuditLogService : IAuditLogService
{
    private readonly IApiClient _apiClient;

    public AuditLogService(IApiClient apiClient) => _apiClient = apiClient;

    public Task<PagedResult<AuditLogDto>?> GetAuditLogsAsync(string? searchText = null, string? module = null,
        string? dateRange = null, Guid? userId = null, int page = 1, int pageSize = 20)
    {
        // Paging is always sent. Each filter is added only when it has a value, and text is
        // escaped so spaces or ampersands stay inside one parameter. For example, page 2 with
        // module "Payroll" gives api/audit-logs?page=2&pageSize=20&module=Payroll.
        var query = new List<string> { $"page={page}", $"pageSize={pageSize}" };
        if (!string.IsNullOrWhiteSpace(searchText)) query.Add($"searchText={Uri.EscapeDataString(searchText)}");
        if (!string.IsNullOrWhiteSpace(module)) query.Add($"module={Uri.EscapeDataString(module)}");
        if (!string.IsNullOrWhiteSpace(dateRange)) query.Add($"dateRange={Uri.EscapeDataString(dateRange)}");
        if (userId.HasValue) query.Add($"userId={userId.Value}");
        return _apiClient.GetAsync<PagedResult<AuditLogDto>?>($"api/audit-logs?{string.Join("&", query)}");
    }

    public Task<List<AuditLogUserDto>?> GetAuditLogUsersAsync() => _apiClient.GetAsync<List<AuditLogUserDto>?>("api/audit-logs/users");
}
