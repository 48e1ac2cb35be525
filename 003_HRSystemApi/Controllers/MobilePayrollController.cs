/*
 * Serves the signed-in employee's payslips and pay summary under api/mobile/payroll, always
 * passing the employee id from the token, not one from the request, to IMobilePayrollService.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Payroll;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// The signed-in employee's own payslips and pay summary (the employee comes from the token).
/// </summary>
[Route("api/mobile/payroll")]
[Authorize]
[RequireModule("Payroll")]
public class MobilePayrollController : ApiControllerBase
{
    private readonly IMobilePayrollService _mobilePayroll;

    public MobilePayrollController(IMobilePayrollService mobilePayroll) => _mobilePayroll = mobilePayroll;

    /// <summary>
    /// Falls back to Guid.Empty when the token carries no employee, so every action still calls the
    /// service, and the outcome for that case is the service's.
    /// </summary>
    private Guid EmployeeId => CurrentEmployeeId ?? Guid.Empty;

    /// <summary>
    /// Year and month are optional query values and reach the service as null when omitted.
    /// </summary>
    [HttpGet("summary")]
    public async Task<ActionResult<MobilePayrollSummaryDto>> GetSummary(int? year, int? month) =>
        FromResult(await _mobilePayroll.GetSummaryAsync(EmployeeId, year, month));

    [HttpGet("payslips")]
    public async Task<ActionResult<PagedResult<MobilePayslipListItemDto>>> GetPayslips([FromQuery] MobilePayslipFilterDto filter) =>
        FromResult(await _mobilePayroll.GetPayslipsAsync(EmployeeId, filter));

    /// <summary>
    /// Only the run id comes from the route; it is paired with the token's employee id.
    /// </summary>
    [HttpGet("payslips/{payrollRunId:guid}")]
    public async Task<ActionResult<MobilePayslipDetailDto>> GetPayslip(Guid payrollRunId) =>
        FromResult(await _mobilePayroll.GetPayslipDetailAsync(EmployeeId, payrollRunId));
}
