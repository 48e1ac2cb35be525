/*
 * Exposes payroll over HTTP, mostly by forwarding route, query and body values to IPayrollService.
 * The one exception is employee search, which goes to IEmployeeService and is trimmed and shaped
 * in the controller. Runs are created directly or from a timesheet period, then processed and
 * moved between states. Lines, pay statements and salary sends are keyed by run and employee,
 * adjustments have full upkeep, and the reports take optional year, month or run filters.
 * Everything sits behind the Payroll module check plus a per-action permission.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Payroll;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Payroll runs and their lines, status moves, salary payments, pay statements, adjustments,
/// reports, and the employee search of the payroll screens.
/// </summary>
[Route("api/payroll")]
[Authorize]
[RequireModule("Payroll")]
public class PayrollController : ApiControllerBase
{
    private readonly IPayrollService _payroll;
    /// <summary>
    /// Used only by SearchEmployees; every other action goes to _payroll.
    /// </summary>
    private readonly IEmployeeService _employees;

    public PayrollController(IPayrollService payroll, IEmployeeService employees)
    {
        _payroll = payroll;
        _employees = employees;
    }

    /// <summary>
    /// All three filters are optional and passed on unchanged. Which one applies when several are
    /// given is up to the service.
    /// </summary>
    [HttpGet("dashboard")]
    [RequirePermission("Payroll", "View")]
    public async Task<ActionResult<PayrollDashboardDto>> GetDashboard(Guid? payrollRunId, int? year, int? month) =>
        FromResult(await _payroll.GetDashboardAsync(payrollRunId, year, month));

    /// <summary>
    /// Page defaults to 1 and pageSize to 20; neither is bounded here.
    /// </summary>
    [HttpGet("runs")]
    [RequirePermission("Payroll", "View")]
    public async Task<ActionResult<PagedResult<PayrollRunListDto>>> GetRuns(int page = 1, int pageSize = 20) =>
        FromResult(await _payroll.GetRunsAsync(page, pageSize));

    [HttpGet("runs/{runId:guid}")]
    [RequirePermission("Payroll", "View")]
    public async Task<ActionResult<PayrollRunDto>> GetRun(Guid runId) => FromResult(await _payroll.GetRunAsync(runId));

    [HttpPost("runs")]
    [RequirePermission("Payroll", "Create")]
    public async Task<ActionResult<PayrollRunDto>> CreateRun(CreatePayrollRunDto dto) =>
        FromResult(await _payroll.CreateRunAsync(dto));

    /// <summary>
    /// The period arrives in a PayrollPeriodRequest body as two DateOnly values and is passed
    /// straight to the service.
    /// </summary>
    [HttpPost("runs/from-timesheets")]
    [RequirePermission("Payroll", "Create")]
    public async Task<ActionResult<PayrollRunDto>> EnsureRunFromTimesheets(PayrollPeriodRequest request) =>
        FromResult(await _payroll.EnsureRunAndProcessAfterTimesheetsSentAsync(request.PeriodStart, request.PeriodEnd));

    /// <summary>
    /// Processing an existing run needs Update, not Create.
    /// </summary>
    [HttpPost("runs/{runId:guid}/process")]
    [RequirePermission("Payroll", "Update")]
    public async Task<ActionResult<PayrollRunDto>> ProcessRun(Guid runId) => FromResult(await _payroll.ProcessRunAsync(runId));

    /// <summary>
    /// The requested move is carried in the dto. This action does not check which transitions are
    /// allowed.
    /// </summary>
    [HttpPost("runs/{runId:guid}/transition")]
    [RequirePermission("Payroll", "Update")]
    public async Task<ActionResult<PayrollRunDto>> TransitionRun(Guid runId, TransitionPayrollRunDto dto) =>
        FromResult(await _payroll.TransitionRunAsync(runId, dto));

    /// <summary>
    /// The run id comes from the route and the paging and filters from the query string.
    /// </summary>
    [HttpGet("runs/{runId:guid}/lines")]
    [RequirePermission("Payroll", "View")]
    public async Task<ActionResult<PagedResult<PayrollRunLineDto>>> GetRunLines(Guid runId, [FromQuery] PayrollRunLinesFilterDto filter) =>
        FromResult(await _payroll.GetRunLinesAsync(runId, filter));

    /// <summary>
    /// Both ids come from the route, so the statement is for one employee within one run.
    /// </summary>
    [HttpGet("runs/{runId:guid}/employees/{employeeId:guid}/pay-statement")]
    [RequirePermission("Payroll", "View")]
    public async Task<ActionResult<PayStatementDto>> GetPayStatement(Guid runId, Guid employeeId) =>
        FromResult(await _payroll.GetPayStatementAsync(runId, employeeId));

    /// <summary>
    /// Sending one employee's salary returns that employee's dashboard row, not the whole run.
    /// </summary>
    [HttpPost("runs/{runId:guid}/employees/{employeeId:guid}/send-salary")]
    [RequirePermission("Payroll", "Update")]
    public async Task<ActionResult<PayrollDashboardRowDto>> SendSalary(Guid runId, Guid employeeId) =>
        FromResult(await _payroll.SendSalaryAsync(runId, employeeId));

    /// <summary>
    /// Query defaults are an empty q and a limit of 20.
    /// </summary>
    [HttpGet("employees/search")]
    [RequirePermission("Payroll", "View")]
    public async Task<ActionResult<List<PayrollEmployeeSearchDto>>> SearchEmployees(string q = "", int limit = 20)
    {
        // Whitespace around q is trimmed before searching. The service returns every match, and
        // the list is cut down afterwards.
        var result = await _employees.SearchAsync(q.Trim());
        if (!result.IsSuccess)
            return Failure(result.Error, result.Errors, result.ErrorCode);
        // The limit is clamped to 1..50 after the search: 0 or a negative value gives 1 row, 200
        // gives 50, and 20 gives at most 20. Data is taken as non-null once IsSuccess is true, and
        // each match is reduced to its id, full name, email and code.
        return result.Data!.Take(Math.Clamp(limit, 1, 50))
            .Select(e => new PayrollEmployeeSearchDto(e.Id, e.FullName, e.Email, e.EmployeeCode)).ToList();
    }

    [HttpGet("adjustments")]
    [RequirePermission("Payroll", "View")]
    public async Task<ActionResult<PagedResult<PayrollAdjustmentDto>>> GetAdjustments([FromQuery] PayrollAdjustmentFilterDto filter) =>
        FromResult(await _payroll.GetAdjustmentsAsync(filter));

    /// <summary>
    /// Here year and month are required ints, whereas the report endpoints take them as optional.
    /// </summary>
    [HttpGet("adjustments/summary")]
    [RequirePermission("Payroll", "View")]
    public async Task<ActionResult<PayrollAdjustmentSummaryDto>> GetAdjustmentSummary(int year, int month, Guid? payrollRunId) =>
        FromResult(await _payroll.GetAdjustmentSummaryAsync(year, month, payrollRunId));

    [HttpGet("adjustments/{id:guid}")]
    [RequirePermission("Payroll", "View")]
    public async Task<ActionResult<PayrollAdjustmentDto>> GetAdjustment(Guid id) => FromResult(await _payroll.GetAdjustmentAsync(id));

    [HttpPost("adjustments")]
    [RequirePermission("Payroll", "Create")]
    public async Task<ActionResult<PayrollAdjustmentDto>> CreateAdjustment(CreatePayrollAdjustmentDto dto) =>
        FromResult(await _payroll.CreateAdjustmentAsync(dto));

    [HttpPut("adjustments/{id:guid}")]
    [RequirePermission("Payroll", "Update")]
    public async Task<ActionResult<PayrollAdjustmentDto>> UpdateAdjustment(Guid id, UpdatePayrollAdjustmentDto dto) =>
        FromResult(await _payroll.UpdateAdjustmentAsync(id, dto));

    [HttpDelete("adjustments/{id:guid}")]
    [RequirePermission("Payroll", "Delete")]
    public async Task<ActionResult<bool>> DeleteAdjustment(Guid id) => FromResult(await _payroll.DeleteAdjustmentAsync(id));

    [HttpGet("reports/summary")]
    [RequirePermission("Payroll", "View")]
    public async Task<ActionResult<PayrollReportsSummaryDto>> GetReportsSummary(int? year, int? month, Guid? payrollRunId) =>
        FromResult(await _payroll.GetReportsSummaryAsync(year, month, payrollRunId));

    /// <summary>
    /// Months defaults to 6 and is passed on without bounds.
    /// </summary>
    [HttpGet("reports/trends")]
    [RequirePermission("Payroll", "View")]
    public async Task<ActionResult<List<PayrollTrendMonthDto>>> GetReportsTrends(int months = 6) =>
        FromResult(await _payroll.GetReportsTrendsAsync(months));

    [HttpGet("reports/allocation")]
    [RequirePermission("Payroll", "View")]
    public async Task<ActionResult<PayrollAllocationDto>> GetReportsAllocation(int? year, int? month, Guid? payrollRunId) =>
        FromResult(await _payroll.GetReportsAllocationAsync(year, month, payrollRunId));

    /// <summary>
    /// Paging and filters for the per-employee report all bind from the query string.
    /// </summary>
    [HttpGet("reports/employee-breakdown")]
    [RequirePermission("Payroll", "View")]
    public async Task<ActionResult<PagedResult<PayrollReportEmployeeRowDto>>> GetReportsEmployeeBreakdown(
        [FromQuery] PayrollReportEmployeeFilterDto filter) =>
        FromResult(await _payroll.GetReportsEmployeeBreakdownAsync(filter));
}

/// <summary>
/// Body of the from-timesheets endpoint; both dates are required.
/// </summary>
public record PayrollPeriodRequest(DateOnly PeriodStart, DateOnly PeriodEnd);

/// <summary>
/// Slim row returned by employee search, built in the controller from the full search result.
/// </summary>
public record PayrollEmployeeSearchDto(Guid Id, string FullName, string Email, string EmployeeCode);
