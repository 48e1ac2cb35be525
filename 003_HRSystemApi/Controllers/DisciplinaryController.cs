/*
 * Manages disciplinary cases through IDisciplinaryService, with each action gated by a
 * Disciplinary permission and its result passed to FromResult. Cases are DisciplinaryCase entities
 * bound straight from the request body and returned unchanged. Update hands the route id to the
 * service next to the entity rather than copying it in. Cases are listed per employee or read by
 * id.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Disciplinary cases of employees: opened, updated (resolved and closed by status) and deleted.
/// </summary>
[Route("api/disciplinary")]
[Authorize]
[RequireModule("Disciplinary")]
public class DisciplinaryController : ApiControllerBase
{
    private readonly IDisciplinaryService _cases;

    public DisciplinaryController(IDisciplinaryService cases) => _cases = cases;

    [HttpGet("by-employee/{employeeId:guid}")]
    [RequirePermission("Disciplinary", "View")]
    public async Task<ActionResult<List<DisciplinaryCase>>> GetByEmployee(Guid employeeId) =>
        FromResult(await _cases.GetByEmployeeAsync(employeeId));

    [HttpGet("{id:guid}")]
    [RequirePermission("Disciplinary", "View")]
    public async Task<ActionResult<DisciplinaryCase>> Get(Guid id) => FromResult(await _cases.GetAsync(id));

    /// <summary>
    /// No employee id comes from the route; any link to an employee must be in the body.
    /// </summary>
    [HttpPost]
    [RequirePermission("Disciplinary", "Create")]
    public async Task<ActionResult<DisciplinaryCase>> Create(DisciplinaryCase incident) => FromResult(await _cases.CreateAsync(incident));

    [HttpPut("{id:guid}")]
    [RequirePermission("Disciplinary", "Update")]
    public async Task<ActionResult<DisciplinaryCase>> Update(Guid id, DisciplinaryCase incident) =>
        FromResult(await _cases.UpdateAsync(id, incident));

    [HttpDelete("{id:guid}")]
    [RequirePermission("Disciplinary", "Delete")]
    public async Task<ActionResult<bool>> Delete(Guid id) => FromResult(await _cases.DeleteAsync(id));
}
