/*
 * Routes payroll component requests to IPayrollComponentService behind the Payroll module check.
 * Reads need View, and writes need Create, Update or Delete. A component can be fetched by guid id
 * or by code, and a set of defaults can be added through a single call.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.DTOs.PayrollComponent;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Payroll components (earnings, deductions, employer cost) with their fixed amounts or formulas.
/// </summary>
[Route("api/payroll/components")]
[Authorize]
[RequireModule("Payroll")]
public class PayrollComponentsController : ApiControllerBase
{
    private readonly IPayrollComponentService _components;

    public PayrollComponentsController(IPayrollComponentService components) => _components = components;

    /// <summary>
    /// Returns every component. The separate active route asks the service for a filtered list.
    /// </summary>
    [HttpGet]
    [RequirePermission("Payroll", "View")]
    public async Task<ActionResult<List<PayrollComponentDto>>> GetAll() => FromResult(await _components.GetAllAsync());

    [HttpGet("active")]
    [RequirePermission("Payroll", "View")]
    public async Task<ActionResult<List<PayrollComponentDto>>> GetActive() => FromResult(await _components.GetActiveAsync());

    [HttpGet("{id:guid}")]
    [RequirePermission("Payroll", "View")]
    public async Task<ActionResult<PayrollComponentDto>> GetById(Guid id) => FromResult(await _components.GetByIdAsync(id));

    /// <summary>
    /// The code is any string under the by-code prefix, so it cannot collide with the {id:guid}
    /// route.
    /// </summary>
    [HttpGet("by-code/{code}")]
    [RequirePermission("Payroll", "View")]
    public async Task<ActionResult<PayrollComponentDto>> GetByCode(string code) => FromResult(await _components.GetByCodeAsync(code));

    [HttpPost]
    [RequirePermission("Payroll", "Create")]
    public async Task<ActionResult<PayrollComponentDto>> Create(CreatePayrollComponentDto dto) =>
        FromResult(await _components.CreateAsync(dto));

    /// <summary>
    /// Seeding takes no body and needs only Create. Which defaults are added, and what happens on a
    /// repeat call, is decided by the service.
    /// </summary>
    [HttpPost("seed-defaults")]
    [RequirePermission("Payroll", "Create")]
    public async Task<ActionResult<bool>> SeedDefaults() => FromResult(await _components.SeedDefaultsAsync());

    /// <summary>
    /// The with-expression copies the body with Id set from the route, so the route id is the one
    /// that gets updated.
    /// </summary>
    [HttpPut("{id:guid}")]
    [RequirePermission("Payroll", "Update")]
    public async Task<ActionResult<PayrollComponentDto>> Update(Guid id, UpdatePayrollComponentDto dto) =>
        FromResult(await _components.UpdateAsync(dto with { Id = id }));

    [HttpDelete("{id:guid}")]
    [RequirePermission("Payroll", "Delete")]
    public async Task<ActionResult<bool>> Delete(Guid id) => FromResult(await _components.DeleteAsync(id));
}
