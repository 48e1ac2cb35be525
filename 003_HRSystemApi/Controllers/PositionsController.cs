/*
 * Routes position requests to IPositionService behind the Positions module check, with a
 * permission per action. Positions can be read in full or select form, by department, by code or
 * by id, along with the employees holding one. The next free code can be fetched before a create.
 * Updates take their id from the route.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Positions: lists, pickers, next code, their employees and upkeep.
/// </summary>
[Route("api/positions")]
[Authorize]
[RequireModule("Positions")]
public class PositionsController : ApiControllerBase
{
    private readonly IPositionService _positions;

    public PositionsController(IPositionService positions) => _positions = positions;

    [RequirePermission("Positions", "View")]
    [HttpGet]
    public async Task<ActionResult<List<PositionDto>>> GetAll() => FromResult(await _positions.GetAllAsync());

    /// <summary>
    /// Returns the select-shaped list for every position, without paging.
    /// </summary>
    [RequirePermission("Positions", "View")]
    [HttpGet("select")]
    public async Task<ActionResult<List<PositionSelectDto>>> GetForSelect() => FromResult(await _positions.GetForSelectAsync());

    /// <summary>
    /// Produces forces the string code out as a JSON string in quotes rather than plain text.
    /// </summary>
    [RequirePermission("Positions", "View")]
    [Produces("application/json")]
    [HttpGet("next-code")]
    public async Task<ActionResult<string>> GetNextCode() => FromResult(await _positions.GetNextCodeAsync());

    /// <summary>
    /// The department id comes from the route; its positions come back as a list.
    /// </summary>
    [RequirePermission("Positions", "View")]
    [HttpGet("by-department/{departmentId:guid}")]
    public async Task<ActionResult<List<PositionDto>>> GetByDepartment(Guid departmentId) =>
        FromResult(await _positions.GetByDepartmentAsync(departmentId));

    /// <summary>
    /// The code/ prefix keeps free-form codes apart from the {id:guid} route.
    /// </summary>
    [RequirePermission("Positions", "View")]
    [HttpGet("code/{code}")]
    public async Task<ActionResult<PositionDto>> GetByCode(string code) => FromResult(await _positions.GetByCodeAsync(code));

    [RequirePermission("Positions", "View")]
    [HttpGet("{id:guid}")]
    public async Task<ActionResult<PositionDto>> GetById(Guid id) => FromResult(await _positions.GetByIdAsync(id));

    /// <summary>
    /// Returns the employees linked to the position, in the employee list shape.
    /// </summary>
    [RequirePermission("Positions", "View")]
    [HttpGet("{id:guid}/employees")]
    public async Task<ActionResult<List<EmployeeListDto>>> GetEmployees(Guid id) => FromResult(await _positions.GetEmployeesAsync(id));

    [RequirePermission("Positions", "Create")]
    [HttpPost]
    public async Task<ActionResult<PositionDto>> Create(CreatePositionDto dto) => FromResult(await _positions.CreateAsync(dto));

    /// <summary>
    /// The with-expression copies the body with Id set from the route, so the route id decides
    /// which position changes.
    /// </summary>
    [RequirePermission("Positions", "Update")]
    [HttpPut("{id:guid}")]
    public async Task<ActionResult<PositionDto>> Update(Guid id, UpdatePositionDto dto) =>
        FromResult(await _positions.UpdateAsync(dto with { Id = id }));

    [RequirePermission("Positions", "Delete")]
    [HttpDelete("{id:guid}")]
    public async Task<ActionResult<bool>> Delete(Guid id) => FromResult(await _positions.DeleteAsync(id));
}
