/*
 * Exposes attendance operations under api/attendance, each guarded by an Attendance permission and
 * forwarded to IAttendanceService, whose result is passed to FromResult. Period endpoints take
 * from and to dates from the query string and hand them on unchanged, leaving any range checks to
 * the service. Update and resolve endpoints copy the route id into the body record with a
 * with-expression, so the route wins over any id in the body. ITenantClock is consulted only by
 * missing-punch detection, and because it sits on the right of ??, it is awaited only when no date
 * was given.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Attendance logs, the attendance dashboard, employees' period logs and summaries, and
/// attendance exceptions with missing-punch detection.
/// </summary>
[Route("api/attendance")]
[Authorize]
[RequireModule("Attendance")]
public class AttendanceController : ApiControllerBase
{
    private readonly IAttendanceService _attendance;
    /// <summary>
    /// Read only in DetectMissingPunches, and only when the query has no date.
    /// </summary>
    private readonly ITenantClock _clock;

    public AttendanceController(IAttendanceService attendance, ITenantClock clock)
    {
        _attendance = attendance;
        _clock = clock;
    }

    [HttpGet("dashboard")]
    [RequirePermission("Attendance", "View")]
    public async Task<ActionResult<AttendanceDashboardDto>> GetDashboard([FromQuery] DateOnly? date) =>
        FromResult(await _attendance.GetDashboardAsync(date));

    [HttpGet("employees/{employeeId:guid}/summary")]
    [RequirePermission("Attendance", "View")]
    public async Task<ActionResult<EmployeeAttendanceSummaryDto>> GetEmployeeSummary(Guid employeeId,
        [FromQuery] DateOnly from, [FromQuery] DateOnly to) =>
        FromResult(await _attendance.GetEmployeeSummaryAsync(employeeId, from, to));

    [HttpGet("employees/{employeeId:guid}/logs")]
    [RequirePermission("Attendance", "View")]
    public async Task<ActionResult<List<EmployeeAttendanceDayDto>>> GetEmployeeLogs(Guid employeeId,
        [FromQuery] DateOnly from, [FromQuery] DateOnly to) =>
        FromResult(await _attendance.GetEmployeeLogsAsync(employeeId, from, to));

    /// <summary>
    /// Although it is a POST, recalculation is gated by Update, like the other endpoints that
    /// change existing attendance data. The service's int result is passed through.
    /// </summary>
    [HttpPost("employees/{employeeId:guid}/recalculate")]
    [RequirePermission("Attendance", "Update")]
    public async Task<ActionResult<int>> Recalculate(Guid employeeId, [FromQuery] DateOnly from, [FromQuery] DateOnly to) =>
        FromResult(await _attendance.RecalculateLateAndOvertimeForEmployeePeriodAsync(employeeId, from, to));

    [HttpGet("logs")]
    [RequirePermission("Attendance", "View")]
    public async Task<ActionResult<PagedResult<AttendanceLogListDto>>> GetLogs([FromQuery] AttendanceLogFilterDto filter) =>
        FromResult(await _attendance.GetLogsPagedAsync(filter));

    [HttpGet("logs/{id:guid}")]
    [RequirePermission("Attendance", "View")]
    public async Task<ActionResult<AttendanceLogDto>> GetLog(Guid id) => FromResult(await _attendance.GetLogByIdAsync(id));

    [HttpPost("logs")]
    [RequirePermission("Attendance", "Create")]
    public async Task<ActionResult<AttendanceLogDto>> CreateLog(CreateAttendanceLogDto dto) =>
        FromResult(await _attendance.CreateLogAsync(dto));

    /// <summary>
    /// The with-expression makes a copy of the body DTO whose Id is the route id, so PUT logs/A
    /// with a body Id of B updates A.
    /// </summary>
    [HttpPut("logs/{id:guid}")]
    [RequirePermission("Attendance", "Update")]
    public async Task<ActionResult<AttendanceLogDto>> UpdateLog(Guid id, UpdateAttendanceLogDto dto) =>
        FromResult(await _attendance.UpdateLogAsync(dto with { Id = id }));

    [HttpDelete("logs/{id:guid}")]
    [RequirePermission("Attendance", "Delete")]
    public async Task<ActionResult<bool>> DeleteLog(Guid id) => FromResult(await _attendance.DeleteLogAsync(id));

    [HttpGet("exceptions")]
    [RequirePermission("Attendance", "View")]
    public async Task<ActionResult<PagedResult<AttendanceExceptionListDto>>> GetExceptions(
        [FromQuery] AttendanceExceptionFilterDto filter) =>
        FromResult(await _attendance.GetExceptionsPagedAsync(filter));

    /// <summary>
    /// The guid constraint on exceptions/{id:guid} keeps the literal "summary" from ever being
    /// taken as an id, whatever the declaration order.
    /// </summary>
    [HttpGet("exceptions/summary")]
    [RequirePermission("Attendance", "View")]
    public async Task<ActionResult<AttendanceExceptionSummaryDto>> GetExceptionSummary(
        [FromQuery] DateOnly from, [FromQuery] DateOnly to) =>
        FromResult(await _attendance.GetExceptionSummaryAsync(from, to));

    [HttpGet("exceptions/{id:guid}")]
    [RequirePermission("Attendance", "View")]
    public async Task<ActionResult<AttendanceExceptionDto>> GetException(Guid id) =>
        FromResult(await _attendance.GetExceptionByIdAsync(id));

    [HttpPost("exceptions")]
    [RequirePermission("Attendance", "Create")]
    public async Task<ActionResult<AttendanceExceptionDto>> CreateException(CreateAttendanceExceptionDto dto) =>
        FromResult(await _attendance.CreateExceptionAsync(dto));

    /// <summary>
    /// As with UpdateLog, the route id replaces the body's Id before the service sees it.
    /// </summary>
    [HttpPost("exceptions/{id:guid}/resolve")]
    [RequirePermission("Attendance", "Update")]
    public async Task<ActionResult<AttendanceExceptionDto>> ResolveException(Guid id, ResolveAttendanceExceptionDto dto) =>
        FromResult(await _attendance.ResolveExceptionAsync(dto with { Id = id }));

    /// <summary>Without a date, the tenant's today.</summary>
    [HttpPost("exceptions/detect-missing-punches")]
    [RequirePermission("Attendance", "Create")]
    public async Task<ActionResult<int>> DetectMissingPunches([FromQuery] DateOnly? date) =>
        FromResult(await _attendance.DetectMissingPunchExceptionsAsync(date ?? await _clock.GetLocalTodayAsync()));
}
