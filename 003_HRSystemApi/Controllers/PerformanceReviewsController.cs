/*
 * Routes review cycles and reviews to IPerformanceReviewService behind the Performance module
 * check. Dashboard, reports and summary take filters and return aggregates. Cycles can be
 * previewed with the same body used to create them. Review edits and approvals pass the caller's
 * employee id, and approvals pass the user id as well. The literal routes (dashboard, reports,
 * summary, cycles) cannot clash with {id:guid}, because none of them is a guid.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Performance;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Review cycles (preview, start, list, edit) and their reviews (fill in, submit, approve), with the
/// dashboard, reports and summary built from them.
/// </summary>
[Route("api/performance-reviews")]
[Authorize]
[RequireModule("Performance")]
public class PerformanceReviewsController : ApiControllerBase
{
    private readonly IPerformanceReviewService _reviews;

    public PerformanceReviewsController(IPerformanceReviewService reviews) => _reviews = reviews;

    /// <summary>
    /// The filter binds from the query string.
    /// </summary>
    [RequirePermission("Performance", "View")]
    [HttpGet("dashboard")]
    public async Task<ActionResult<PerformanceDashboardDto>> GetDashboard([FromQuery] PerformanceDashboardFilterDto filter) =>
        FromResult(await _reviews.GetDashboardAsync(filter));

    [RequirePermission("Performance", "View")]
    [HttpGet("reports")]
    public async Task<ActionResult<PerformanceReportDto>> GetReports([FromQuery] PerformanceReportFilterDto filter) =>
        FromResult(await _reviews.GetReportsAsync(filter));

    /// <summary>
    /// The cycleId is optional; when omitted, null goes to the service.
    /// </summary>
    [RequirePermission("Performance", "View")]
    [HttpGet("summary")]
    public async Task<ActionResult<PerformanceReviewSummaryDto>> GetSummary(Guid? cycleId) =>
        FromResult(await _reviews.GetReviewSummaryAsync(cycleId));

    /// <summary>
    /// Page defaults to 1 and pageSize to 20, unbounded here.
    /// </summary>
    [RequirePermission("Performance", "View")]
    [HttpGet("cycles")]
    public async Task<ActionResult<PagedResult<PerformanceReviewCycleListDto>>> GetCycles(int page = 1, int pageSize = 20) =>
        FromResult(await _reviews.GetCyclesAsync(page, pageSize));

    /// <summary>
    /// Returns an unpaged list of cycles in the select shape.
    /// </summary>
    [RequirePermission("Performance", "View")]
    [HttpGet("cycles/select")]
    public async Task<ActionResult<List<PerformanceReviewCycleSelectDto>>> GetCycleSelectList() =>
        FromResult(await _reviews.GetCycleSelectListAsync());

    [RequirePermission("Performance", "View")]
    [HttpGet("cycles/{id:guid}")]
    public async Task<ActionResult<PerformanceReviewCycleDto>> GetCycle(Guid id) => FromResult(await _reviews.GetCycleByIdAsync(id));

    /// <summary>
    /// Takes the same body as CreateCycle but needs only View, and it is routed apart from the
    /// create call.
    /// </summary>
    [RequirePermission("Performance", "View")]
    [HttpPost("cycles/preview")]
    public async Task<ActionResult<CyclePreviewDto>> PreviewCycle(CreatePerformanceReviewCycleDto dto) =>
        FromResult(await _reviews.PreviewCycleAsync(dto));

    [RequirePermission("Performance", "Create")]
    [HttpPost("cycles")]
    public async Task<ActionResult<PerformanceReviewCycleDto>> CreateCycle(CreatePerformanceReviewCycleDto dto) =>
        FromResult(await _reviews.CreateCycleAsync(dto));

    /// <summary>
    /// The id comes from the route and the changes from the body, passed separately.
    /// </summary>
    [RequirePermission("Performance", "Update")]
    [HttpPut("cycles/{id:guid}")]
    public async Task<ActionResult<PerformanceReviewCycleDto>> UpdateCycle(Guid id, UpdatePerformanceReviewCycleDto dto) =>
        FromResult(await _reviews.UpdateCycleAsync(id, dto));

    /// <summary>
    /// Reviews are listed from the base route, with paging and filters from the query string.
    /// </summary>
    [RequirePermission("Performance", "View")]
    [HttpGet]
    public async Task<ActionResult<PagedResult<PerformanceReviewListDto>>> GetReviews([FromQuery] PerformanceReviewFilterDto filter) =>
        FromResult(await _reviews.GetReviewsPagedAsync(filter));

    [RequirePermission("Performance", "View")]
    [HttpGet("{id:guid}")]
    public async Task<ActionResult<PerformanceReviewDto>> GetReview(Guid id) => FromResult(await _reviews.GetReviewByIdAsync(id));

    /// <summary>
    /// Unlike goal creation, the caller's employee id is passed with no Guid.Empty fallback, so a
    /// caller without a linked employee sends null.
    /// </summary>
    [RequirePermission("Performance", "Update")]
    [HttpPut("{id:guid}")]
    public async Task<ActionResult<PerformanceReviewDto>> UpdateReview(Guid id, UpdatePerformanceReviewDto dto) =>
        FromResult(await _reviews.UpdateReviewAsync(id, dto, CurrentEmployeeId));

    /// <summary>
    /// Approval passes the caller's user id and employee id, with the approval details from the
    /// body.
    /// </summary>
    [RequirePermission("Performance", "Update")]
    [HttpPost("{id:guid}/approve")]
    public async Task<ActionResult<PerformanceReviewDto>> ApproveReview(Guid id, ApprovePerformanceReviewDto dto) =>
        FromResult(await _reviews.ApproveReviewAsync(id, CurrentUserId, dto, CurrentEmployeeId));
}
