/*
 * Serves role and permission management under api/roles, passing reads straight to IRoleService.
 * Each action that creates, updates or deletes a role, or assigns its permissions, first awaits
 * PlanRefusalAsync. That method asks IPlanFeatureService whether the current tenant's plan allows
 * role changes. Only when it answers null does the service call run; otherwise a 403 is returned
 * and nothing reaches IRoleService. The two reads are not gated by the plan.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Roles and their permissions; only a plan that allows it (Enterprise) may create, edit or delete them.
/// </summary>
[Route("api/roles")]
[Authorize]
[RequireModule("Roles")]
public class RolesController : ApiControllerBase
{
    private readonly IRoleService _roles;
    /// <summary>
    /// Consulted only by PlanRefusalAsync, together with the tenant id from _tenant.
    /// </summary>
    private readonly IPlanFeatureService _plans;
    private readonly ITenantProvider _tenant;

    public RolesController(IRoleService roles, IPlanFeatureService plans, ITenantProvider tenant)
    {
        _roles = roles;
        _plans = plans;
        _tenant = tenant;
    }

    [RequirePermission("Roles", "View")]
    [HttpGet]
    public async Task<ActionResult<List<RoleDto>>> GetAll() => FromResult(await _roles.GetAllAsync());

    [RequirePermission("Roles", "View")]
    [HttpGet("{id:guid}")]
    public async Task<ActionResult<RoleDto>> GetById(Guid id) => FromResult(await _roles.GetByIdAsync(id));

    /// <summary>
    /// The ?? works because PlanRefusalAsync yields null when the plan allows changes. A non-null
    /// refusal short-circuits, so the service call on the right is never evaluated.
    /// </summary>
    [RequirePermission("Roles", "Create")]
    [HttpPost]
    public async Task<ActionResult<RoleDto>> Create(CreateRoleDto dto) =>
        await PlanRefusalAsync() ?? FromResult(await _roles.CreateAsync(dto));

    [RequirePermission("Roles", "Update")]
    [HttpPut("{id:guid}")]
    public async Task<ActionResult<RoleDto>> Update(Guid id, CreateRoleDto dto) =>
        await PlanRefusalAsync() ?? FromResult(await _roles.UpdateAsync(id, dto));

    [RequirePermission("Roles", "Delete")]
    [HttpDelete("{id:guid}")]
    public async Task<ActionResult<bool>> Delete(Guid id) =>
        await PlanRefusalAsync() ?? FromResult(await _roles.DeleteAsync(id));

    /// <summary>
    /// Assigning permissions counts as a role change, so the plan check applies here too.
    /// </summary>
    [RequirePermission("Roles", "Update")]
    [HttpPost("{roleId:guid}/permissions")]
    public async Task<ActionResult<RoleDto>> AssignPermissions(Guid roleId, AssignPermissionsDto dto) =>
        await PlanRefusalAsync() ?? FromResult(await _roles.AssignPermissionsAsync(roleId, dto));

    private async Task<ActionResult?> PlanRefusalAsync()
    {
        // Returning null means no refusal; every caller relies on that to fall through to its
        // service call.
        if (await _plans.CanMutateRolesAsync(_tenant.GetCurrentTenantId()))
            return null;
        // The one message serves both as the summary and as the only entry in the error list. The
        // code RoleChangesNotAllowed lets a client tell this refusal apart from other errors.
        const string message = "Your subscription plan does not allow creating, editing or deleting roles.";
        return new ObjectResult(new ErrorResponse(message, [message], "RoleChangesNotAllowed"))
            { StatusCode = StatusCodes.Status403Forbidden };
    }
}
