/*
 * Forwards leave policy reads and writes under api/leave-policies to ILeavePolicyService and
 * returns each result through FromResult. The LeavePolicies module's View, Create, Update and
 * Delete permissions sit on the matching actions.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.DTOs.LeavePolicy;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Enums;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Leave policies: the entitlement of each leave category that new balances start from.
/// </summary>
[Route("api/leave-policies")]
[Authorize]
[RequireModule("LeavePolicies")]
public class LeavePoliciesController : ApiControllerBase
{
    private readonly ILeavePolicyService _policies;

    public LeavePoliciesController(ILeavePolicyService policies) => _policies = policies;

    [RequirePermission("LeavePolicies", "View")]
    [HttpGet]
    public async Task<ActionResult<List<LeavePolicyDto>>> GetAll() => FromResult(await _policies.GetAllAsync());

    [RequirePermission("LeavePolicies", "View")]
    [HttpGet("active")]
    public async Task<ActionResult<List<LeavePolicyDto>>> GetActive() => FromResult(await _policies.GetActiveAsync());

    [RequirePermission("LeavePolicies", "View")]
    [HttpGet("{id:guid}")]
    public async Task<ActionResult<LeavePolicyDto?>> GetById(Guid id) => FromResult(await _policies.GetByIdAsync(id));

    /// <summary>
    /// The category segment binds to LeaveCategory from the enum member's name or its numeric
    /// value.
    /// </summary>
    [RequirePermission("LeavePolicies", "View")]
    [HttpGet("by-category/{category}")]
    public async Task<ActionResult<List<LeavePolicyDto>>> GetByCategory(LeaveCategory category) =>
        FromResult(await _policies.GetByCategoryAsync(category));

    [RequirePermission("LeavePolicies", "Create")]
    [HttpPost]
    public async Task<ActionResult<LeavePolicyDto>> Create(CreateLeavePolicyDto dto) => FromResult(await _policies.CreateAsync(dto));

    /// <summary>
    /// The route id is written over the body's Id in a copy before the update.
    /// </summary>
    [RequirePermission("LeavePolicies", "Update")]
    [HttpPut("{id:guid}")]
    public async Task<ActionResult<LeavePolicyDto>> Update(Guid id, UpdateLeavePolicyDto dto) =>
        FromResult(await _policies.UpdateAsync(dto with { Id = id }));

    /// <summary>
    /// Deletes by route id, and the answer is the service's boolean.
    /// </summary>
    [RequirePermission("LeavePolicies", "Delete")]
    [HttpDelete("{id:guid}")]
    public async Task<ActionResult<bool>> Delete(Guid id) => FromResult(await _policies.DeleteAsync(id));

    /// <summary>
    /// Seeding the default policies takes no input and carries the Create permission, and the
    /// answer is the service's boolean.
    /// </summary>
    [RequirePermission("LeavePolicies", "Create")]
    [HttpPost("seed-defaults")]
    public async Task<ActionResult<bool>> SeedDefaults() => FromResult(await _policies.SeedDefaultsAsync());
}
