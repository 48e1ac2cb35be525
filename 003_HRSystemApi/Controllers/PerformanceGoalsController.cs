/*
 * Routes performance goal requests to IPerformanceGoalService behind the Performance module check,
 * with a permission per action. Creation is the only step that adds caller identity, attaching the
 * caller's employee id. Progress has its own PATCH route that forwards a single value.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Performance;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Performance goals: filtered lists, detail, creation (assigned by the caller), edits, progress and deletion.
/// </summary>
[Route("api/performance-goals")]
[Authorize]
[RequireModule("Performance")]
public class PerformanceGoalsController : ApiControllerBase
{
    private readonly IPerformanceGoalService _goals;

    public PerformanceGoalsController(IPerformanceGoalService goals) => _goals = goals;

    /// <summary>
    /// Paging and filters bind from the query string.
    /// </summary>
    [RequirePermission("Performance", "View")]
    [HttpGet]
    public async Task<ActionResult<PagedResult<PerformanceGoalListDto>>> GetPaged([FromQuery] PerformanceGoalFilterDto filter) =>
        FromResult(await _goals.GetGoalsPagedAsync(filter));

    [RequirePermission("Performance", "View")]
    [HttpGet("{id:guid}")]
    public async Task<ActionResult<PerformanceGoalDto>> GetById(Guid id) => FromResult(await _goals.GetGoalByIdAsync(id));

    /// <summary>
    /// The caller's employee id is passed as the second argument. A caller with no linked employee
    /// id sends Guid.Empty instead.
    /// </summary>
    [RequirePermission("Performance", "Create")]
    [HttpPost]
    public async Task<ActionResult<PerformanceGoalDto>> Create(CreatePerformanceGoalDto dto) =>
        FromResult(await _goals.CreateGoalAsync(dto, CurrentEmployeeId ?? Guid.Empty));

    /// <summary>
    /// The id comes from the route and the changes from the body, passed separately.
    /// </summary>
    [RequirePermission("Performance", "Update")]
    [HttpPut("{id:guid}")]
    public async Task<ActionResult<PerformanceGoalDto>> Update(Guid id, UpdatePerformanceGoalDto dto) =>
        FromResult(await _goals.UpdateGoalAsync(id, dto));

    /// <summary>
    /// Only dto.Progress is forwarded, so the service never sees any other field of the body.
    /// </summary>
    [RequirePermission("Performance", "Update")]
    [HttpPatch("{id:guid}/progress")]
    public async Task<ActionResult<PerformanceGoalDto>> UpdateProgress(Guid id, UpdateGoalProgressDto dto) =>
        FromResult(await _goals.UpdateProgressAsync(id, dto.Progress));

    [RequirePermission("Performance", "Delete")]
    [HttpDelete("{id:guid}")]
    public async Task<ActionResult<bool>> Delete(Guid id) => FromResult(await _goals.DeleteGoalAsync(id));
}
