/*
 * Serves permission lookups behind the Roles module check, and the class-level Roles/View
 * permission applies to every action. The actions return the service values through Ok rather than
 * FromResult, so there is no failure mapping here. The cache invalidation action also declares
 * Roles/Update.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// The permission catalog, a role's permission keys, and a user's roles, permissions and checks.
/// </summary>
[Route("api/permissions")]
[Authorize]
[RequireModule("Roles")]
[RequirePermission("Roles", "View")]
public class PermissionsController : ApiControllerBase
{
    private readonly IPermissionService _permissions;

    public PermissionsController(IPermissionService permissions) => _permissions = permissions;

    /// <summary>
    /// Ok wraps whatever the service returns, with no result check.
    /// </summary>
    [HttpGet]
    public async Task<ActionResult<List<PermissionGroupDto>>> GetAllGrouped() => Ok(await _permissions.GetAllPermissionsGroupedAsync());

    [HttpGet("role/{roleId:guid}")]
    public async Task<ActionResult<List<string>>> GetByRole(Guid roleId) => Ok(await _permissions.GetPermissionsByRoleIdAsync(roleId));

    [HttpGet("user/{userId:guid}")]
    public async Task<ActionResult<List<string>>> GetByUser(Guid userId) => Ok(await _permissions.GetUserPermissionsAsync(userId));

    [HttpGet("user/{userId:guid}/roles")]
    public async Task<ActionResult<List<string>>> GetUserRoles(Guid userId) => Ok(await _permissions.GetUserRolesAsync(userId));

    /// <summary>
    /// All three values bind from the query string, for example
    /// ?userId=...&amp;module=Payroll&amp;action=View.
    /// </summary>
    [HttpGet("check")]
    public async Task<ActionResult<bool>> Check(Guid userId, string module, string action) =>
        Ok(await _permissions.CheckPermissionAsync(userId, module, action));

    /// <summary>
    /// Declares Update in addition to the class's View requirement.
    /// </summary>
    [RequirePermission("Roles", "Update")]
    [HttpPost("user/{userId:guid}/invalidate-cache")]
    public ActionResult<bool> InvalidateUserCache(Guid userId)
    {
        // The call is synchronous, and true is returned whenever it completes without throwing.
        _permissions.InvalidateUserCache(userId);
        return Ok(true);
    }
}
