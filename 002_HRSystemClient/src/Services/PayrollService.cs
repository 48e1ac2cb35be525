/*
 * Wraps the payroll endpoints as thin calls on the injected IApiClient, grouped into dashboard,
 * run, adjustment and report operations. Each method builds a relative URL under one shared prefix
 * and adds only the query parameters that have values. It returns the client's task without
 * awaiting it, so results and exceptions reach the caller exactly as IApiClient produces them.
 * Apart from the client reference, the class keeps no state between calls, and no method needs
 * another to run first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Payroll;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.Services;

public class PayrollService : IPayrollService
{
    /// <summary>
    /// This is the only dependency. It is set once in the constructor, and every request goes
    /// through it.
    /// </summary>
    private IApiClient _apiClient;
    /// <summary>
    /// This relative prefix is shared by every route here, so changing it moves all payroll calls
    /// at once.
    /// </summary>
    private const string BasePath = "api/payroll";

    public PayrollService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    #region Dashboard

    public Task<PayrollDashboardDto> GetDashboardAsync(Guid? payrollRunId = null, int? year = null, int? month = null)
    {
        // All three filters are optional. Only the ones supplied become parameters, always in the
        // order run, year, month.
        var queryParams = new List<string>();
        
        if (payrollRunId.HasValue)
            queryParams.Add($"payrollRunId={payrollRunId.Value}");
        if (year.HasValue)
            queryParams.Add($"year={year.Value}");
        if (month.HasValue)
            queryParams.Add($"month={month.Value}");

        // With no filters the URL ends at "/dashboard" with no '?'. With only month set to 3, the
        // suffix is "?month=3".
        var queryString = queryParams.Count > 0 ? $"?{string.Join("&", queryParams)}" : string.Empty;
        return _apiClient.GetAsync<PayrollDashboardDto>($"{BasePath}/dashboard{queryString}");
    }

    #endregion

    #region Runs

    /// <summary>
    /// Page and pageSize are sent exactly as given; nothing clamps them here.
    /// </summary>
    public Task<PagedResult<PayrollRunListDto>> GetRunsAsync(int page = 1, int pageSize = 20)
    {
        return _apiClient.GetAsync<PagedResult<PayrollRunListDto>>($"{BasePath}/runs?page={page}&pageSize={pageSize}");
    }

    public Task<PayrollRunDto> GetRunAsync(Guid runId)
    {
        return _apiClient.GetAsync<PayrollRunDto>($"{BasePath}/runs/{runId}");
    }

    public Task<PayrollRunDto> CreateRunAsync(CreatePayrollRunDto dto)
    {
        return _apiClient.PostAsync<PayrollRunDto>($"{BasePath}/runs", dto);
    }

    public Task<PayrollRunDto> ProcessRunAsync(Guid runId)
    {
        // Processing takes no request body, so null is posted.
        return _apiClient.PostAsync<PayrollRunDto>($"{BasePath}/runs/{runId}/process", null);
    }

    public Task<PayrollRunDto> TransitionRunAsync(Guid runId, PayrollRunStatus targetStatus)
    {
        // The body is an anonymous object with one property, targetStatus, which carries the
        // requested state.
        return _apiClient.PostAsync<PayrollRunDto>($"{BasePath}/runs/{runId}/transition", new { targetStatus });
    }

    /// <summary>
    /// The filter must not be null. Page and PageSize are always sent, so the query is never empty
    /// and the '?' can be written directly into the URL.
    /// </summary>
    public Task<PagedResult<PayrollRunLineDto>> GetRunLinesAsync(Guid runId, PayrollRunLinesFilterDto filter)
    {
        var queryParams = new List<string>
        {
            $"Page={filter.Page}",
            $"PageSize={filter.PageSize}",
        };
        // Only the free-text search needs escaping. The Guid and integer values contain only
        // URL-safe characters.
        if (!string.IsNullOrWhiteSpace(filter.Search))
            queryParams.Add($"Search={Uri.EscapeDataString(filter.Search)}");
        if (filter.DepartmentId.HasValue)
            queryParams.Add($"DepartmentId={filter.DepartmentId.Value}");
        // The status enum is sent as its underlying number, not its name.
        if (filter.Status.HasValue)
            queryParams.Add($"Status={(int)filter.Status.Value}");

        return _apiClient.GetAsync<PagedResult<PayrollRunLineDto>>(
            $"{BasePath}/runs/{runId}/lines?{string.Join("&", queryParams)}");
    }

    public Task<PayStatementDto> GetPayStatementAsync(Guid runId, Guid employeeId)
    {
        return _apiClient.GetAsync<PayStatementDto>(
            $"{BasePath}/runs/{runId}/employees/{employeeId}/pay-statement");
    }

    /// <summary>
    /// The result type is nullable, so callers must handle a null row.
    /// </summary>
    public Task<PayrollDashboardRowDto?> SendSalaryAsync(Guid runId, Guid employeeId)
    {
        return _apiClient.PostAsync<PayrollDashboardRowDto?>(
            $"{BasePath}/runs/{runId}/employees/{employeeId}/send-salary", null);
    }

    public Task<List<PayrollEmployeeSearchDto>> SearchEmployeesAsync(string query, int limit = 20)
    {
        // The query is trimmed before escaping, so surrounding spaces never reach the server; for
        // example, " a b " becomes "a%20b". The query must not be null, because Trim is called on
        // it.
        var q = Uri.EscapeDataString(query.Trim());
        // The limit is clamped to 1..50: 0 becomes 1, 100 becomes 50, and 20 stays 20.
        var take = Math.Clamp(limit, 1, 50);
        return _apiClient.GetAsync<List<PayrollEmployeeSearchDto>>(
            $"{BasePath}/employees/search?q={q}&limit={take}");
    }

    #endregion

    #region Adjustments

    public Task<PagedResult<PayrollAdjustmentDto>> GetAdjustmentsAsync(PayrollAdjustmentFilterDto filter)
    {
        // Paging is always present and each optional filter is appended only when set. The
        // parameter order therefore follows the checks below.
        var queryParams = new List<string>
        {
            $"Page={filter.Page}",
            $"PageSize={filter.PageSize}"
        };
        if (filter.PeriodYear.HasValue) queryParams.Add($"PeriodYear={filter.PeriodYear.Value}");
        if (filter.PeriodMonth.HasValue) queryParams.Add($"PeriodMonth={filter.PeriodMonth.Value}");
        if (filter.PayrollRunId.HasValue) queryParams.Add($"PayrollRunId={filter.PayrollRunId.Value}");
        if (filter.EmployeeId.HasValue) queryParams.Add($"EmployeeId={filter.EmployeeId.Value}");
        // The adjustment type is sent as its numeric enum value.
        if (filter.AdjustmentType.HasValue) queryParams.Add($"AdjustmentType={(int)filter.AdjustmentType.Value}");
        if (!string.IsNullOrWhiteSpace(filter.Search)) queryParams.Add($"Search={Uri.EscapeDataString(filter.Search)}");

        return _apiClient.GetAsync<PagedResult<PayrollAdjustmentDto>>($"{BasePath}/adjustments?{string.Join("&", queryParams)}");
    }

    public Task<PayrollAdjustmentDto> CreateAdjustmentAsync(CreatePayrollAdjustmentDto dto)
    {
        return _apiClient.PostAsync<PayrollAdjustmentDto>($"{BasePath}/adjustments", dto);
    }

    public Task<PayrollAdjustmentDto> UpdateAdjustmentAsync(Guid id, UpdatePayrollAdjustmentDto dto)
    {
        return _apiClient.PutAsync<PayrollAdjustmentDto>($"{BasePath}/adjustments/{id}", dto);
    }

    /// <summary>
    /// The client's bool is returned directly. Any exception from the client reaches the caller
    /// unchanged.
    /// </summary>
    public Task<bool> DeleteAdjustmentAsync(Guid id)
    {
        return _apiClient.DeleteAsync($"{BasePath}/adjustments/{id}");
    }

    public Task<PayrollAdjustmentSummaryDto> GetAdjustmentSummaryAsync(int year, int month, Guid? payrollRunId = null)
    {
        // Year and month are required here, so they always lead the query. The run id narrows it
        // only when given.
        var queryParams = new List<string> { $"year={year}", $"month={month}" };
        if (payrollRunId.HasValue)
        {
            queryParams.Add($"payrollRunId={payrollRunId.Value}");
        }

        return _apiClient.GetAsync<PayrollAdjustmentSummaryDto>($"{BasePath}/adjustments/summary?{string.Join("&", queryParams)}");
    }

    #endregion

    #region Reports

    public Task<PayrollReportsSummaryDto> GetReportsSummaryAsync(int? year = null, int? month = null, Guid? payrollRunId = null)
    {
        var queryParams = new List<string>();
        if (year.HasValue) queryParams.Add($"year={year.Value}");
        if (month.HasValue) queryParams.Add($"month={month.Value}");
        if (payrollRunId.HasValue) queryParams.Add($"payrollRunId={payrollRunId.Value}");

        // This uses the same pattern as the dashboard: if every argument is null, no '?' is added
        // at all.
        var queryString = queryParams.Count > 0 ? $"?{string.Join("&", queryParams)}" : string.Empty;
        return _apiClient.GetAsync<PayrollReportsSummaryDto>($"{BasePath}/reports/summary{queryString}");
    }

    public Task<List<PayrollTrendMonthDto>> GetReportsTrendsAsync(int months = 6)
    {
        // Months is clamped to 1..24, so 0 asks for 1 month and 36 asks for 24.
        return _apiClient.GetAsync<List<PayrollTrendMonthDto>>($"{BasePath}/reports/trends?months={Math.Clamp(months, 1, 24)}");
    }

    public Task<PayrollAllocationDto> GetReportsAllocationAsync(int? year = null, int? month = null, Guid? payrollRunId = null)
    {
        var queryParams = new List<string>();
        if (year.HasValue) queryParams.Add($"year={year.Value}");
        if (month.HasValue) queryParams.Add($"month={month.Value}");
        if (payrollRunId.HasValue) queryParams.Add($"payrollRunId={payrollRunId.Value}");

        var queryString = queryParams.Count > 0 ? $"?{string.Join("&", queryParams)}" : string.Empty;
        return _apiClient.GetAsync<PayrollAllocationDto>($"{BasePath}/reports/allocation{queryString}");
    }

    public Task<PagedResult<PayrollReportEmployeeRowDto>> GetReportsEmployeeBreakdownAsync(PayrollReportEmployeeFilterDto filter)
    {
        // The breakdown supports only period, run and escaped search filters on top of paging. It
        // has no department or status filter.
        var queryParams = new List<string>
        {
            $"Page={filter.Page}",
            $"PageSize={filter.PageSize}"
        };
        if (filter.PeriodYear.HasValue) queryParams.Add($"PeriodYear={filter.PeriodYear.Value}");
        if (filter.PeriodMonth.HasValue) queryParams.Add($"PeriodMonth={filter.PeriodMonth.Value}");
        if (filter.PayrollRunId.HasValue) queryParams.Add($"PayrollRunId={filter.PayrollRunId.Value}");
        if (!string.IsNullOrWhiteSpace(filter.Search)) queryParams.Add($"Search={Uri.EscapeDataString(filter.Search)}");

        return _apiClient.GetAsync<PagedResult<PayrollReportEmployeeRowDto>>($"{BasePath}/reports/employee-breakdown?{string.Join("&", queryParams)}");
    }

    #endregion
}
