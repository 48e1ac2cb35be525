/*
 * Maps the asset register onto routes under api/assets. Each action is guarded by an Assets
 * permission and delegates to IAssetService, whose result goes through FromResult. Asset entities
 * are bound straight from the request body and returned as they come back. Assigning and returning
 * are separate POSTs: assign is keyed by asset id with the employee in the body, while return is
 * keyed by the assignment record's id.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// The equipment register, and assigning an asset to an employee and taking it back.
/// </summary>
[Route("api/assets")]
[Authorize]
[RequireModule("Assets")]
public class AssetsController : ApiControllerBase
{
    private readonly IAssetService _assets;

    public AssetsController(IAssetService assets) => _assets = assets;

    [HttpGet]
    [RequirePermission("Assets", "View")]
    public async Task<ActionResult<List<Asset>>> GetAll() => FromResult(await _assets.GetAllAsync());

    [HttpGet("{id:guid}")]
    [RequirePermission("Assets", "View")]
    public async Task<ActionResult<Asset>> GetById(Guid id) => FromResult(await _assets.GetByIdAsync(id));

    [HttpPost]
    [RequirePermission("Assets", "Create")]
    public async Task<ActionResult<Asset>> Create(Asset asset) => FromResult(await _assets.CreateAsync(asset));

    [HttpPut("{id:guid}")]
    [RequirePermission("Assets", "Update")]
    public async Task<ActionResult<Asset>> Update(Guid id, Asset asset) => FromResult(await _assets.UpdateAsync(id, asset));

    [HttpDelete("{id:guid}")]
    [RequirePermission("Assets", "Delete")]
    public async Task<ActionResult<bool>> Delete(Guid id) => FromResult(await _assets.DeleteAsync(id));

    /// <summary>
    /// Assigning counts as an Update of the asset, not a Create.
    /// </summary>
    [HttpPost("{id:guid}/assign")]
    [RequirePermission("Assets", "Update")]
    public async Task<ActionResult<AssetAssignment>> Assign(Guid id, AssignAssetRequest request) =>
        FromResult(await _assets.AssignToEmployeeAsync(id, request.EmployeeId));

    /// <summary>
    /// The route takes the assignment id, not the asset id, such as the id on the AssetAssignment
    /// that Assign returned.
    /// </summary>
    [HttpPost("assignments/{assignmentId:guid}/return")]
    [RequirePermission("Assets", "Update")]
    public async Task<ActionResult<AssetAssignment>> Return(Guid assignmentId) => FromResult(await _assets.ReturnAssetAsync(assignmentId));
}

/// <summary>
/// Request body for Assign; only the employee id travels in the body since the asset id is in the
/// route.
/// </summary>
public record AssignAssetRequest(Guid EmployeeId);
