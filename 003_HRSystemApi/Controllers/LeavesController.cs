/*
 * Serves the leave module under api/Leaves: requests and their review, balances, history,
 * calendar, reports and the dashboard all go to ILeaveService, and each result is returned through
 * FromResult. Reading needs the Leaves View permission, creating needs Create and deleting needs
 * Delete, while both editing and reviewing need Update. The review actions pass CurrentUserId, so
 * the reviewer is taken from the token rather than from the request.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Leaves;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Leave requests and their review, balances, history, calendar and reports.
/// </summary>
[Route("api/Leaves")]
[Authorize]
[RequireModule("Leaves")]
public class LeavesController : ApiControllerBase
{
    private readonly ILeaveService _leaves;

    public LeavesController(ILeaveService leaves) => _leaves = leaves;

    [RequirePermission("Leaves", "View")]
    [HttpGet("dashboard")]
    public async Task<ActionResult<LeaveDashboardDto>> Dashboard() => FromResult(await _leaves.GetDashboardAsync());

    [RequirePermission("Leaves", "View")]
    [HttpGet("requests")]
    public async Task<ActionResult<PagedResult<LeaveRequestListDto>>> GetRequests([FromQuery] LeaveRequestFilterDto filter) =>
        FromResult(await _leaves.GetRequestsPagedAsync(filter));

    [RequirePermission("Leaves", "View")]
    [HttpGet("requests/{id:guid}")]
    public async Task<ActionResult<LeaveRequestDetailDto>> GetRequest(Guid id) => FromResult(await _leaves.GetRequestByIdAsync(id));

    [RequirePermission("Leaves", "Create")]
    [HttpPost("requests")]
    public async Task<ActionResult<LeaveRequestDetailDto>> Create(CreateLeaveRequestDto dto) =>
        FromResult(await _leaves.CreateRequestAsync(dto));

    /// <summary>
    /// The route id overwrites any Id in the body through a record copy.
    /// </summary>
    [RequirePermission("Leaves", "Update")]
    [HttpPut("requests/{id:guid}")]
    public async Task<ActionResult<LeaveRequestDetailDto>> Update(Guid id, UpdateLeaveRequestDto dto) =>
        FromResult(await _leaves.UpdateRequestAsync(dto with { Id = id }));

    [RequirePermission("Leaves", "Delete")]
    [HttpDelete("requests/{id:guid}")]
    public async Task<ActionResult<bool>> Delete(Guid id) => FromResult(await _leaves.DeleteRequestAsync(id));

    /// <summary>
    /// Approval takes no body; the approver is the signed-in user.
    /// </summary>
    [RequirePermission("Leaves", "Update")]
    [HttpPost("requests/{id:guid}/approve")]
    public async Task<ActionResult<LeaveRequestDetailDto>> Approve(Guid id) =>
        FromResult(await _leaves.ApproveRequestAsync(id, CurrentUserId));

    /// <summary>
    /// Rejection likewise takes no body or reason, only the request id from the route and the
    /// signed-in reviewer.
    /// </summary>
    [RequirePermission("Leaves", "Update")]
    [HttpPost("requests/{id:guid}/reject")]
    public async Task<ActionResult<LeaveRequestDetailDto>> Reject(Guid id) =>
        FromResult(await _leaves.RejectRequestAsync(id, CurrentUserId));

    /// <summary>
    /// The ids come from a JSON array in the body and are passed as a whole together with the
    /// reviewer; the int answer is the count the service returns, and an empty array is passed on
    /// as it is.
    /// </summary>
    [RequirePermission("Leaves", "Update")]
    [HttpPost("requests/approve-bulk")]
    public async Task<ActionResult<int>> ApproveBulk(List<Guid> ids) =>
        FromResult(await _leaves.ApproveBulkAsync(ids, CurrentUserId));

    [RequirePermission("Leaves", "View")]
    [HttpGet("balances")]
    public async Task<ActionResult<PagedResult<LeaveBalanceRowDto>>> Balances([FromQuery] LeaveBalanceFilterDto filter) =>
        FromResult(await _leaves.GetBalancesPagedAsync(filter));

    [RequirePermission("Leaves", "View")]
    [HttpGet("history")]
    public async Task<ActionResult<PagedResult<LeaveHistoryRowDto>>> History([FromQuery] LeaveHistoryFilterDto filter) =>
        FromResult(await _leaves.GetHistoryPagedAsync(filter));

    /// <summary>
    /// year, month and the optional departmentId are bound as simple values from the request, not
    /// from the route, and are not range-checked here, so month 13 reaches the service.
    /// </summary>
    [RequirePermission("Leaves", "View")]
    [HttpGet("calendar")]
    public async Task<ActionResult<LeaveCalendarDto>> Calendar(int year, int month, Guid? departmentId) =>
        FromResult(await _leaves.GetCalendarAsync(year, month, departmentId));

    /// <summary>
    /// Either bound may be omitted, and an omitted one reaches the service as null.
    /// </summary>
    [RequirePermission("Leaves", "View")]
    [HttpGet("reports/summary")]
    public async Task<ActionResult<LeaveReportsSummaryDto>> ReportsSummary(DateOnly? from, DateOnly? to) =>
        FromResult(await _leaves.GetReportsSummaryAsync(from, to));
}
