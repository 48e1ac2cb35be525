/*
 * Wraps the leave-management HTTP endpoints under api/Leaves: each method builds a relative URL,
 * sometimes with a query string, and hands it to the injected IApiClient, returning its
 * deserialized result unchanged. The list methods share one pattern: optional filters are added
 * only when set, Page and PageSize are always appended, and the parts are joined with '&'. Enum
 * filters are sent as their integer values, and free text is escaped with Uri.EscapeDataString.
 * The class holds no state beyond the client reference, so its calls can be made in any order.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Leaves;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.Services;

public class LeaveService : ILeaveService
{
    private readonly IApiClient _apiClient;
    private const string BasePath = "api/Leaves";

    public LeaveService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public Task<LeaveDashboardDto?> GetDashboardAsync()
    {
        return _apiClient.GetAsync<LeaveDashboardDto>($"{BasePath}/dashboard");
    }

    public Task<PagedResult<LeaveRequestListDto>?> GetRequestsAsync(LeaveRequestFilterDto filter)
    {
        var query = BuildRequestFilterQuery(filter);
        // BuildRequestFilterQuery always includes Page and PageSize, so the '?' is never followed
        // by an empty query.
        return _apiClient.GetAsync<PagedResult<LeaveRequestListDto>>($"{BasePath}/requests?{query}");
    }

    public Task<LeaveRequestDetailDto?> GetRequestByIdAsync(Guid id)
    {
        return _apiClient.GetAsync<LeaveRequestDetailDto>($"{BasePath}/requests/{id}");
    }

    public Task<LeaveRequestDetailDto?> CreateRequestAsync(CreateLeaveRequestDto dto)
    {
        return _apiClient.PostAsync<LeaveRequestDetailDto>($"{BasePath}/requests", dto);
    }

    public Task<LeaveRequestDetailDto?> UpdateRequestAsync(UpdateLeaveRequestDto dto)
    {
        // The route id is taken from dto.Id, so the same id travels in both the path and the body.
        return _apiClient.PutAsync<LeaveRequestDetailDto>($"{BasePath}/requests/{dto.Id}", dto);
    }

    public Task<bool> DeleteRequestAsync(Guid id)
    {
        return _apiClient.DeleteAsync($"{BasePath}/requests/{id}");
    }

    public Task<LeaveRequestDetailDto?> ApproveRequestAsync(Guid id)
    {
        // An empty anonymous object is posted as the body; the action itself is carried entirely
        // by the route.
        return _apiClient.PostAsync<LeaveRequestDetailDto>($"{BasePath}/requests/{id}/approve", new { });
    }

    public Task<LeaveRequestDetailDto?> RejectRequestAsync(Guid id)
    {
        return _apiClient.PostAsync<LeaveRequestDetailDto>($"{BasePath}/requests/{id}/reject", new { });
    }

    public async Task<int> ApproveBulkAsync(IReadOnlyList<Guid> ids)
    {
        // The count is read as int?, so if the client yields null the method reports 0 approved.
        var cnt = await _apiClient.PostAsync<int?>($"{BasePath}/requests/approve-bulk", ids);
        return cnt ?? 0;
    }

    public Task<PagedResult<LeaveBalanceRowDto>?> GetBalancesAsync(LeaveBalanceFilterDto filter)
    {
        var parts = new List<string>();
        // Whitespace-only terms are dropped; a term such as "a&b" is escaped to "a%26b" so it
        // cannot split the query into extra parameters.
        if (!string.IsNullOrWhiteSpace(filter.SearchTerm)) parts.Add("SearchTerm=" + Uri.EscapeDataString(filter.SearchTerm));
        if (filter.DepartmentId.HasValue) parts.Add($"DepartmentId={filter.DepartmentId.Value}");
        parts.Add($"Page={filter.Page}");
        parts.Add($"PageSize={filter.PageSize}");
        return _apiClient.GetAsync<PagedResult<LeaveBalanceRowDto>>($"{BasePath}/balances?{string.Join("&", parts)}");
    }

    public Task<PagedResult<LeaveHistoryRowDto>?> GetHistoryAsync(LeaveHistoryFilterDto filter)
    {
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(filter.SearchTerm)) parts.Add("SearchTerm=" + Uri.EscapeDataString(filter.SearchTerm));
        // Category is sent as its numeric enum value, not its name.
        if (filter.Category.HasValue) parts.Add($"Category={(int)filter.Category.Value}");
        parts.Add($"Page={filter.Page}");
        parts.Add($"PageSize={filter.PageSize}");
        return _apiClient.GetAsync<PagedResult<LeaveHistoryRowDto>>($"{BasePath}/history?{string.Join("&", parts)}");
    }

    public Task<LeaveCalendarDto?> GetCalendarAsync(int year, int month, Guid? departmentId = null)
    {
        var query = $"year={year}&month={month}";
        // A supplied but empty Guid is treated like null, so the query stays "year=Y&month=M" with
        // no department filter.
        if (departmentId is { } deptId && deptId != Guid.Empty)
            query += $"&departmentId={deptId}";
        return _apiClient.GetAsync<LeaveCalendarDto>($"{BasePath}/calendar?{query}");
    }

    public Task<LeaveReportsSummaryDto?> GetReportsSummaryAsync(DateOnly? from, DateOnly? to)
    {
        var parts = new List<string>();
        // Dates are written as yyyy-MM-dd; when neither bound is given, qs stays empty and no '?'
        // is appended.
        if (from.HasValue) parts.Add($"from={from.Value:yyyy-MM-dd}");
        if (to.HasValue) parts.Add($"to={to.Value:yyyy-MM-dd}");
        var qs = parts.Count > 0 ? "?" + string.Join("&", parts) : "";
        return _apiClient.GetAsync<LeaveReportsSummaryDto>($"{BasePath}/reports/summary{qs}");
    }

    private static string BuildRequestFilterQuery(LeaveRequestFilterDto filter)
    {
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(filter.SearchTerm)) parts.Add("SearchTerm=" + Uri.EscapeDataString(filter.SearchTerm));
        if (filter.Category.HasValue) parts.Add($"Category={(int)filter.Category.Value}");
        if (filter.Status.HasValue) parts.Add($"Status={(int)filter.Status.Value}");
        // A Period equal to "Period" in any casing is skipped, exactly as if no period were given.
        if (!string.IsNullOrWhiteSpace(filter.Period) && !filter.Period.Equals("Period", StringComparison.OrdinalIgnoreCase))
            parts.Add("Period=" + Uri.EscapeDataString(filter.Period));
        parts.Add($"Page={filter.Page}");
        parts.Add($"PageSize={filter.PageSize}");
        return string.Join("&", parts);
    }
}
