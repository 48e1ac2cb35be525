using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Payroll;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Every call wraps its payload in Result, so check the outcome before reading the value. Runs move
/// through a state machine, and some calls only act on certain states. ProcessRunAsync acts only on
/// Draft or Calculating runs. SendSalaryAsync needs Calculated or Approved. GetPayStatementAsync
/// refuses unpaid runs. EnsureRunAndProcessAfterTimesheetsSentAsync is idempotent, so a repeated
/// notification for the same period must not create a second run. Creating, updating or deleting an
/// adjustment also changes the matching run line and the run totals, so the two stay in step. Where
/// payrollRunId is given it overrides year and month. GetReportsTrendsAsync takes 1 to 12 months:
/// with 6 requested and only 4 paid runs, at most 4 bars come back, oldest first.
/// </summary>
public interface IPayrollService
{
    /// <summary>Monthly summary KPIs + preview lines for a run (left panel of Payroll module).</summary>
    Task<Result<PayrollDashboardDto>> GetDashboardAsync(Guid? payrollRunId, int? year, int? month);

    /// <summary>List payroll runs newest first.</summary>
    Task<Result<PagedResult<PayrollRunListDto>>> GetRunsAsync(int page, int pageSize);

    /// <summary>Run detail with header fields.</summary>
    Task<Result<PayrollRunDto>> GetRunAsync(Guid id);

    /// <summary>Create a draft run (initial status Draft).</summary>
    Task<Result<PayrollRunDto>> CreateRunAsync(CreatePayrollRunDto dto);

    /// <summary>Recalculate totals, auto-create missing periods, and sync lines for draft/calculating runs only.</summary>
    Task<Result<PayrollRunDto>> ProcessRunAsync(Guid runId);

    /// <summary>Idempotent: ensure a payroll run for the given period and sync lines (after notification “timesheets sent”).</summary>
    Task<Result<PayrollRunDto>> EnsureRunAndProcessAfterTimesheetsSentAsync(DateOnly periodStart, DateOnly periodEnd);

    /// <summary>Manual run status transition (state machine).</summary>
    Task<Result<PayrollRunDto>> TransitionRunAsync(Guid runId, TransitionPayrollRunDto dto);

    /// <summary>Paginated per-employee lines for a run.</summary>
    Task<Result<PagedResult<PayrollRunLineDto>>> GetRunLinesAsync(Guid runId, PayrollRunLinesFilterDto filter);

    /// <summary>
    /// Marks the employee&apos;s salary as sent (Paid): payroll line and matching <see cref="Domain.Entities.PayrollEntry"/>
    /// for that period. Requires the run to be Calculated or Approved.
    /// </summary>
    Task<Result<PayrollDashboardRowDto>> SendSalaryAsync(Guid runId, Guid employeeId);

    /// <summary>List adjustments with optional filters; list projections omit <c>Reason</c>.</summary>
    Task<Result<PagedResult<PayrollAdjustmentDto>>> GetAdjustmentsAsync(PayrollAdjustmentFilterDto filter);

    /// <summary>Single adjustment by id (includes reason).</summary>
    Task<Result<PayrollAdjustmentDto>> GetAdjustmentAsync(Guid id);

    /// <summary>KPI cards and optional by-type breakdown (same filters as list, ignoring pagination).</summary>
    Task<Result<PayrollAdjustmentSummaryDto>> GetAdjustmentSummaryAsync(int year, int month, Guid? payrollRunId);

    /// <summary>Create adjustment; merges effective bonus/deductions into the matching <see cref="PayrollRunLine"/> and refreshes run totals.</summary>
    Task<Result<PayrollAdjustmentDto>> CreateAdjustmentAsync(CreatePayrollAdjustmentDto dto);

    /// <summary>Update adjustment; syncs the matching payroll line when the amount is impactful.</summary>
    Task<Result<PayrollAdjustmentDto>> UpdateAdjustmentAsync(Guid id, UpdatePayrollAdjustmentDto dto);

    /// <summary>Delete adjustment; reconciles the matching run line and totals when applicable.</summary>
    Task<Result<bool>> DeleteAdjustmentAsync(Guid id);

    /// <summary>KPI cards for the latest paid payroll run (<paramref name="payrollRunId"/> overrides selection).</summary>
    Task<Result<PayrollReportsSummaryDto>> GetReportsSummaryAsync(int? year, int? month, Guid? payrollRunId);

    /// <summary>
    /// Bar-chart series for the payroll reports page. Auto-picks the <paramref name="months"/> (1–12,
    /// most recent first) most recent paid runs that have ≥1 employee line — same picker used by
    /// Summary, so the chart and KPIs always agree. Result is ordered oldest → newest and is empty
    /// when there are no paid runs.
    /// </summary>
    Task<Result<List<PayrollTrendMonthDto>>> GetReportsTrendsAsync(int months = 6);

    /// <summary>Legacy + new category totals. Shares summary run-selection logic.</summary>
    Task<Result<PayrollAllocationDto>> GetReportsAllocationAsync(int? year, int? month, Guid? payrollRunId);

    /// <summary>Paginated employee-level breakdown with search + sort.</summary>
    Task<Result<PagedResult<PayrollReportEmployeeRowDto>>> GetReportsEmployeeBreakdownAsync(PayrollReportEmployeeFilterDto filter);

    /// <summary>Pay-statement preview: one line's full breakdown + payment metadata. Rejects unpaid runs so drafts aren't disclosed early.</summary>
    Task<Result<PayStatementDto>> GetPayStatementAsync(Guid runId, Guid employeeId);
}
