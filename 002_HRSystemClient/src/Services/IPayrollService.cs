/*
 * Declares the client-side payroll operations the views call. These cover a dashboard, payroll
 * runs and their per-employee lines, pay statements, salary sending and employee search. They also
 * cover manual adjustments with a monthly summary, and reports. Most calls return a nullable DTO
 * or a PagedResult. DeleteAdjustmentAsync returns a bool, and SearchEmployeesAsync and
 * GetReportsTrendsAsync return non-nullable lists.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Payroll;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.Services;

public interface IPayrollService
{
    /// <summary>
    /// All three filters are optional and default to null, so a caller can pass a run id, a year
    /// and month, or nothing at all.
    /// </summary>
    Task<PayrollDashboardDto?> GetDashboardAsync(
        Guid? payrollRunId = null,
        int? year = null,
        int? month = null);

    Task<PagedResult<PayrollRunListDto>?> GetRunsAsync(int page = 1, int pageSize = 20);
    Task<PayrollRunDto?> GetRunAsync(Guid runId);
    Task<PayrollRunDto?> CreateRunAsync(CreatePayrollRunDto dto);
    Task<PayrollRunDto?> ProcessRunAsync(Guid runId);
    /// <summary>
    /// Takes the wanted PayrollRunStatus as a target instead of having one method per status
    /// change.
    /// </summary>
    Task<PayrollRunDto?> TransitionRunAsync(Guid runId, PayrollRunStatus targetStatus);

    Task<PagedResult<PayrollRunLineDto>?> GetRunLinesAsync(Guid runId, PayrollRunLinesFilterDto filter);

    Task<PayStatementDto?> GetPayStatementAsync(Guid runId, Guid employeeId);
    Task<PayrollDashboardRowDto?> SendSalaryAsync(Guid runId, Guid employeeId);
    Task<List<PayrollEmployeeSearchDto>> SearchEmployeesAsync(string query, int limit = 20);
        Task<PagedResult<PayrollAdjustmentDto>?> GetAdjustmentsAsync(PayrollAdjustmentFilterDto filter);
        Task<PayrollAdjustmentDto?> CreateAdjustmentAsync(CreatePayrollAdjustmentDto dto);
        Task<PayrollAdjustmentDto?> UpdateAdjustmentAsync(Guid id, UpdatePayrollAdjustmentDto dto);
        Task<bool> DeleteAdjustmentAsync(Guid id);
        Task<PayrollAdjustmentSummaryDto?> GetAdjustmentSummaryAsync(int year, int month, Guid? payrollRunId = null);
    Task<PayrollReportsSummaryDto?> GetReportsSummaryAsync(int? year = null, int? month = null, Guid? payrollRunId = null);
    /// <summary>
    /// Defaults to the last 6 months when no count is given.
    /// </summary>
    Task<List<PayrollTrendMonthDto>> GetReportsTrendsAsync(int months = 6);
    Task<PayrollAllocationDto?> GetReportsAllocationAsync(int? year = null, int? month = null, Guid? payrollRunId = null);
    Task<PagedResult<PayrollReportEmployeeRowDto>?> GetReportsEmployeeBreakdownAsync(PayrollReportEmployeeFilterDto filter);
}
