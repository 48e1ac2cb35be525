/*
 * Serves the mobile attendance screens for the employee named in the token, forwarding to
 * IMobileAttendanceService. Every action except location validation first reads CurrentEmployeeId.
 * When it is absent, the action answers with the NoEmployee failure without calling the service.
 * No action carries a permission attribute; only the Attendance module marker applies.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// The signed-in employee's own attendance on the mobile app: check-in and check-out inside an
/// office's radius, today, history, day details, calendar, monthly summary and the home dashboard.
/// </summary>
[Route("api/mobile/attendance")]
[Authorize]
[RequireModule("Attendance")]
public class MobileAttendanceController : ApiControllerBase
{
    /// <summary>
    /// Shared failure message for tokens that carry no employee id.
    /// </summary>
    private const string NoEmployee = "Your account is not linked to an employee.";

    private readonly IMobileAttendanceService _mobile;

    public MobileAttendanceController(IMobileAttendanceService mobile) => _mobile = mobile;

    [HttpGet("dashboard")]
    public async Task<ActionResult<MobileHomeDashboardDto>> GetDashboard() =>
        CurrentEmployeeId is { } id ? FromResult(await _mobile.GetHomeDashboardAsync(id)) : Failure(NoEmployee);

    [HttpGet("today")]
    public async Task<ActionResult<MobileTodayAttendanceDto>> GetToday() =>
        CurrentEmployeeId is { } id ? FromResult(await _mobile.GetTodayAttendanceAsync(id)) : Failure(NoEmployee);

    /// <summary>
    /// Year and month are optional and pass through as null when omitted, which leaves the choice
    /// of period to the service.
    /// </summary>
    [HttpGet("monthly-summary")]
    public async Task<ActionResult<MobileMonthlySummaryDto>> GetMonthlySummary([FromQuery] int? year, [FromQuery] int? month) =>
        CurrentEmployeeId is { } id ? FromResult(await _mobile.GetMonthlySummaryAsync(id, year, month)) : Failure(NoEmployee);

    /// <summary>
    /// Location validation needs no employee id and is forwarded for any signed-in user.
    /// </summary>
    [HttpPost("validate-location")]
    public async Task<ActionResult<LocationValidationResultDto>> ValidateLocation(ValidateLocationDto dto) =>
        FromResult(await _mobile.ValidateLocationAsync(dto));

    /// <summary>
    /// The employee id is taken from the token and passed alongside the body.
    /// </summary>
    [HttpPost("check-in")]
    public async Task<ActionResult<MobileCheckInResultDto>> CheckIn(MobileCheckInDto dto) =>
        CurrentEmployeeId is { } id ? FromResult(await _mobile.CheckInAsync(id, dto)) : Failure(NoEmployee);

    [HttpPost("check-out")]
    public async Task<ActionResult<MobileCheckOutResultDto>> CheckOut(MobileCheckOutDto dto) =>
        CurrentEmployeeId is { } id ? FromResult(await _mobile.CheckOutAsync(id, dto)) : Failure(NoEmployee);

    /// <summary>
    /// Paging and filter values bind from the query into the filter object.
    /// </summary>
    [HttpGet("history")]
    public async Task<ActionResult<PagedResult<MobileAttendanceHistoryItemDto>>> GetHistory(
        [FromQuery] MobileAttendanceHistoryFilterDto filter) =>
        CurrentEmployeeId is { } id ? FromResult(await _mobile.GetHistoryAsync(id, filter)) : Failure(NoEmployee);

    /// <summary>
    /// An omitted date reaches the service as null.
    /// </summary>
    [HttpGet("day")]
    public async Task<ActionResult<MobileDayDetailsDto>> GetDayDetails([FromQuery] DateOnly? date) =>
        CurrentEmployeeId is { } id ? FromResult(await _mobile.GetDayDetailsAsync(id, date)) : Failure(NoEmployee);

    /// <summary>
    /// Year and month are handled the same way as in the monthly summary.
    /// </summary>
    [HttpGet("calendar")]
    public async Task<ActionResult<MobileAttendanceCalendarDto>> GetCalendar([FromQuery] int? year, [FromQuery] int? month) =>
        CurrentEmployeeId is { } id ? FromResult(await _mobile.GetCalendarAsync(id, year, month)) : Failure(NoEmployee);
}
