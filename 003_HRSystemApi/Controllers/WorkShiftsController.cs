/*
 * Serves work shift templates under api/work-shifts through IWorkShiftService, forwarding each
 * action to one call and FromResult. The class needs a signed-in user and the WorkShifts module,
 * and each action adds a WorkShifts permission. Per-employee assignments live under a deeper route
 * in another controller.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.DTOs.WorkShift;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Work shift templates: list, active ones, detail, create, update and delete.
/// </summary>
[Route("api/work-shifts")]
[Authorize]
[RequireModule("WorkShifts")]
public class WorkShiftsController : ApiControllerBase
{
    /// <summary>
    /// The one service behind every action.
    /// </summary>
    private readonly IWorkShiftService _shifts;

    public WorkShiftsController(IWorkShiftService shifts) => _shifts = shifts;

    [HttpGet]
    [RequirePermission("WorkShifts", "View")]
    public async Task<ActionResult<List<WorkShiftDto>>> GetAll() => FromResult(await _shifts.GetAllAsync());

    /// <summary>
    /// Lists only active shifts, while GetAll includes inactive ones as well.
    /// </summary>
    [HttpGet("active")]
    [RequirePermission("WorkShifts", "View")]
    public async Task<ActionResult<List<WorkShiftDto>>> GetActive() => FromResult(await _shifts.GetActiveAsync());

    [HttpGet("{id:guid}")]
    [RequirePermission("WorkShifts", "View")]
    public async Task<ActionResult<WorkShiftDto>> GetById(Guid id) => FromResult(await _shifts.GetByIdAsync(id));

    [HttpPost]
    [RequirePermission("WorkShifts", "Create")]
    public async Task<ActionResult<WorkShiftDto>> Create(CreateWorkShiftDto dto) => FromResult(await _shifts.CreateAsync(dto));

    /// <summary>
    /// The route id replaces any Id in the body through the with expression.
    /// </summary>
    [HttpPut("{id:guid}")]
    [RequirePermission("WorkShifts", "Update")]
    public async Task<ActionResult<WorkShiftDto>> Update(Guid id, UpdateWorkShiftDto dto) =>
        FromResult(await _shifts.UpdateAsync(dto with { Id = id }));

    /// <summary>
    /// Answers with a bool from the service.
    /// </summary>
    [HttpDelete("{id:guid}")]
    [RequirePermission("WorkShifts", "Delete")]
    public async Task<ActionResult<bool>> Delete(Guid id) => FromResult(await _shifts.DeleteAsync(id));
}
