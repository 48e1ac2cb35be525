/*
 * Wraps the timesheet endpoints of the API client: filtered listing, single lookup, period
 * generation, status updates, payroll hand-off, eligibility and period summaries. Period dates go
 * into query strings as yyyy-MM-dd. A null reply from the API client passes straight back to the
 * caller, and the calls that return counts give a null count for it.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Attendance;

namespace HRSystem.Client.Services;

public class TimesheetService : ITimesheetService
{
    private readonly IApiClient _apiClient;

    public TimesheetService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public async Task<PagedResult<TimesheetListDto>?> GetTimesheetsAsync(TimesheetFilterDto filter)
    {
        var query = BuildTimesheetFilterQuery(filter);
        return await _apiClient.GetAsync<PagedResult<TimesheetListDto>>($"api/timesheets?{query}");
    }

    public async Task<TimesheetDto?> GetTimesheetByIdAsync(Guid id)
    {
        return await _apiClient.GetAsync<TimesheetDto>($"api/timesheets/{id}");
    }

    public async Task<int?> GenerateTimesheetsAsync(DateOnly periodStart, DateOnly periodEnd)
    {
        // Both dates travel in the query string and the body is null; GeneratedCount is taken from
        // the response record, or null if there is no reply.
        var response = await _apiClient.PostAsync<GenerateTimesheetsResponse>(
            $"api/timesheets/generate?periodStart={periodStart:yyyy-MM-dd}&periodEnd={periodEnd:yyyy-MM-dd}",
            null);
        return response?.GeneratedCount;
    }

    public async Task<TimesheetDto?> UpdateTimesheetStatusAsync(Guid id, UpdateTimesheetStatusDto dto)
    {
        return await _apiClient.PutAsync<TimesheetDto>($"api/timesheets/{id}/status", dto);
    }

    public async Task<int?> SendToPayrollAsync(SendToPayrollDto dto)
    {
        var response = await _apiClient.PostAsync<SendToPayrollResponse>("api/timesheets/send-to-payroll", dto);
        return response?.SentCount;
    }

    public async Task<SendToPayrollEligibilityDto?> GetSendToPayrollEligibilityAsync(DateOnly periodStart, DateOnly periodEnd)
    {
        return await _apiClient.GetAsync<SendToPayrollEligibilityDto>(
            $"api/timesheets/send-to-payroll/eligibility?periodStart={periodStart:yyyy-MM-dd}&periodEnd={periodEnd:yyyy-MM-dd}");
    }

    public async Task<TimesheetSummaryDto?> GetSummaryAsync(DateOnly periodStart, DateOnly periodEnd)
    {
        return await _apiClient.GetAsync<TimesheetSummaryDto>(
            $"api/timesheets/summary?periodStart={periodStart:yyyy-MM-dd}&periodEnd={periodEnd:yyyy-MM-dd}");
    }

    /// <summary>
    /// Optional filters appear in the query only when set, while paging and sorting are always
    /// sent. For example, SearchTerm "a b", Page 1, PageSize 20, SortBy "Name" and SortDescending
    /// false give
    /// "SearchTerm=a%20b&amp;Page=1&amp;PageSize=20&amp;SortBy=Name&amp;SortDescending=False".
    /// </summary>
    private static string BuildTimesheetFilterQuery(TimesheetFilterDto filter)
    {
        var parameters = new List<string>();

        if (!string.IsNullOrWhiteSpace(filter.SearchTerm))
            parameters.Add($"SearchTerm={Uri.EscapeDataString(filter.SearchTerm)}");

        if (filter.EmployeeId.HasValue)
            parameters.Add($"EmployeeId={filter.EmployeeId}");

        if (filter.DepartmentId.HasValue)
            parameters.Add($"DepartmentId={filter.DepartmentId}");

        if (filter.PeriodStart.HasValue)
            parameters.Add($"PeriodStart={filter.PeriodStart.Value:yyyy-MM-dd}");

        if (filter.PeriodEnd.HasValue)
            parameters.Add($"PeriodEnd={filter.PeriodEnd.Value:yyyy-MM-dd}");

        // Status is sent as its numeric enum value, not as its name.
        if (filter.Status.HasValue)
            parameters.Add($"Status={(int)filter.Status.Value}");

        parameters.Add($"Page={filter.Page}");
        parameters.Add($"PageSize={filter.PageSize}");
        // SortBy must not be null, because Uri.EscapeDataString throws on null.
        parameters.Add($"SortBy={Uri.EscapeDataString(filter.SortBy)}");
        // A bool formats as True or False here.
        parameters.Add($"SortDescending={filter.SortDescending}");

        return string.Join("&", parameters);
    }

    /// <summary>
    /// These private response shapes exist only to read the single count from the generate and
    /// send-to-payroll replies.
    /// </summary>
    private record GenerateTimesheetsResponse(int GeneratedCount);
    private record SendToPayrollResponse(int SentCount);
}
