/*
 * Lets the employee named in the token list and file leave, permission and attendance-correction
 * requests, and preview leave balances, through IMobileRequestService. Each action answers with
 * the NoEmployee failure when the token has no employee id; otherwise it forwards that id with the
 * request's values. All of it sits under the Leaves module, including permission and correction
 * requests.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Requests;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Enums;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// The signed-in employee's own leave, permission and attendance-correction requests (mobile app).
/// </summary>
[Route("api/mobile/requests")]
[Authorize]
[RequireModule("Leaves")]
public class MobileRequestsController : ApiControllerBase
{
    private const string NoEmployee = "Your account is not linked to an employee record.";

    private readonly IMobileRequestService _requests;

    public MobileRequestsController(IMobileRequestService requests) => _requests = requests;

    /// <summary>
    /// Filter and paging values bind from the query string.
    /// </summary>
    [HttpGet]
    public async Task<ActionResult<PagedResult<MobileRequestListItemDto>>> GetMine([FromQuery] MobileRequestFilterDto filter) =>
        CurrentEmployeeId is { } employeeId ? FromResult(await _requests.GetMyRequestsAsync(employeeId, filter)) : Failure(NoEmployee);

    [HttpGet("leave-types")]
    public async Task<ActionResult<List<MobileLeaveTypeOptionDto>>> LeaveTypes() =>
        CurrentEmployeeId is { } employeeId ? FromResult(await _requests.GetLeaveTypesAsync(employeeId)) : Failure(NoEmployee);

    /// <summary>
    /// Category and both dates are taken from the request, and the preview is forwarded with no
    /// check here that startDate comes before endDate.
    /// </summary>
    [HttpGet("leave-preview")]
    public async Task<ActionResult<MobileLeaveBalancePreviewDto>> PreviewLeave(LeaveCategory category, DateOnly startDate, DateOnly endDate) =>
        CurrentEmployeeId is { } employeeId
            ? FromResult(await _requests.PreviewLeaveAsync(employeeId, category, startDate, endDate))
            : Failure(NoEmployee);

    /// <summary>
    /// The body describes the leave, and the employee it is for comes from the token.
    /// </summary>
    [HttpPost("leave")]
    public async Task<ActionResult<MobileRequestSubmitResultDto>> CreateLeave(CreateMobileLeaveRequestDto dto) =>
        CurrentEmployeeId is { } employeeId ? FromResult(await _requests.CreateLeaveAsync(employeeId, dto)) : Failure(NoEmployee);

    [HttpPost("permission")]
    public async Task<ActionResult<MobileRequestSubmitResultDto>> CreatePermission(CreateMobilePermissionRequestDto dto) =>
        CurrentEmployeeId is { } employeeId ? FromResult(await _requests.CreatePermissionAsync(employeeId, dto)) : Failure(NoEmployee);

    /// <summary>
    /// Correction requests share the submit result type with leave and permission requests.
    /// </summary>
    [HttpPost("attendance-correction")]
    public async Task<ActionResult<MobileRequestSubmitResultDto>> CreateAttendanceCorrection(CreateMobileAttendanceCorrectionDto dto) =>
        CurrentEmployeeId is { } employeeId
            ? FromResult(await _requests.CreateAttendanceCorrectionAsync(employeeId, dto))
            : Failure(NoEmployee);
}
