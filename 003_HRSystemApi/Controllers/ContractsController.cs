/*
 * Exposes employment contract operations under api/contracts through IContractService. Each action
 * is guarded by a Contracts permission and returned via FromResult. Lookups are by contract id or
 * by employee, including the employee's current contract. Update copies the route id into the body
 * record, while Renew and Terminate pass the route id next to their own input.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.DTOs.Contract;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Employment contracts: per employee, the current one, create, update, renew, terminate, delete.
/// </summary>
[Route("api/contracts")]
[Authorize]
[RequireModule("Contracts")]
public class ContractsController : ApiControllerBase
{
    private readonly IContractService _contracts;

    public ContractsController(IContractService contracts) => _contracts = contracts;

    [HttpGet("{id:guid}")]
    [RequirePermission("Contracts", "View")]
    public async Task<ActionResult<ContractDto?>> GetById(Guid id) => FromResult(await _contracts.GetByIdAsync(id));

    [HttpGet("by-employee/{employeeId:guid}")]
    [RequirePermission("Contracts", "View")]
    public async Task<ActionResult<List<ContractDto>>> GetByEmployee(Guid employeeId) =>
        FromResult(await _contracts.GetByEmployeeAsync(employeeId));

    [HttpGet("by-employee/{employeeId:guid}/current")]
    [RequirePermission("Contracts", "View")]
    public async Task<ActionResult<ContractDto?>> GetCurrentByEmployee(Guid employeeId) =>
        FromResult(await _contracts.GetCurrentByEmployeeAsync(employeeId));

    [HttpPost]
    [RequirePermission("Contracts", "Create")]
    public async Task<ActionResult<ContractDto>> Create(CreateContractDto dto) => FromResult(await _contracts.CreateAsync(dto));

    /// <summary>
    /// The with-expression replaces any body Id with the route id.
    /// </summary>
    [HttpPut("{id:guid}")]
    [RequirePermission("Contracts", "Update")]
    public async Task<ActionResult<ContractDto>> Update(Guid id, UpdateContractDto dto) =>
        FromResult(await _contracts.UpdateAsync(dto with { Id = id }));

    [HttpDelete("{id:guid}")]
    [RequirePermission("Contracts", "Delete")]
    public async Task<ActionResult<bool>> Delete(Guid id) => FromResult(await _contracts.DeleteAsync(id));

    /// <summary>
    /// Renewal needs Create, not Update. The body is a full CreateContractDto and the route id
    /// names the contract being renewed.
    /// </summary>
    [HttpPost("{id:guid}/renew")]
    [RequirePermission("Contracts", "Create")]
    public async Task<ActionResult<ContractDto>> Renew(Guid id, CreateContractDto dto) =>
        FromResult(await _contracts.RenewAsync(id, dto));

    /// <summary>
    /// A missing or null Reason is sent to the service as an empty string, so the service never
    /// sees null here.
    /// </summary>
    [HttpPost("{id:guid}/terminate")]
    [RequirePermission("Contracts", "Update")]
    public async Task<ActionResult<bool>> Terminate(Guid id, TerminateContractRequest request) =>
        FromResult(await _contracts.TerminateAsync(id, request.Reason ?? string.Empty));
}

public record TerminateContractRequest(string? Reason);
