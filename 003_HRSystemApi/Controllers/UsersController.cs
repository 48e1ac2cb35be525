/*
 * Manages user accounts under api/users through IUserService. Each action forwards one call to
 * FromResult. Where a route id and a body both name the user, the route id is copied into the body
 * with a with expression. The class needs a signed-in user and the Users module, and each action
 * adds a Users permission. The password reset instead needs the administrator role and answers 404
 * outside Development.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Infrastructure.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// User accounts: employees' logins and roles, account upkeep, passwords, locks and activation.
/// </summary>
[Route("api/users")]
[Authorize]
[RequireModule("Users")]
public class UsersController : ApiControllerBase
{
    /// <summary>
    /// Every action, including the reset, goes through this service.
    /// </summary>
    private readonly IUserService _users;

    public UsersController(IUserService users) => _users = users;

    /// <summary>
    /// Lists employees with their account access, paged and filtered from the query string.
    /// </summary>
    [RequirePermission("Users", "View")]
    [HttpGet("employee-access")]
    public async Task<ActionResult<PagedResult<EmployeeAccessDto>>> GetEmployeeAccess([FromQuery] EmployeeAccessFilterDto filter) =>
        FromResult(await _users.GetEmployeeAccessPagedAsync(filter));

    /// <summary>
    /// employeeId names an employee, not a user; the roles to give travel in the body.
    /// </summary>
    [RequirePermission("Users", "Update")]
    [HttpPut("employee/{employeeId:guid}/roles")]
    public async Task<ActionResult<AssignEmployeeRolesResultDto>> AssignRoles(Guid employeeId, AssignEmployeeRolesDto dto) =>
        FromResult(await _users.AssignRolesToEmployeeAsync(employeeId, dto));

    [RequirePermission("Users", "View")]
    [HttpGet]
    public async Task<ActionResult<PagedResult<UserListDto>>> GetPaged([FromQuery] UserFilterDto filter) =>
        FromResult(await _users.GetPagedAsync(filter));

    /// <summary>
    /// Answers with the detail DTO, while the list answers with list DTOs.
    /// </summary>
    [RequirePermission("Users", "View")]
    [HttpGet("{id:guid}")]
    public async Task<ActionResult<UserDetailsDto>> GetById(Guid id) => FromResult(await _users.GetByIdAsync(id));

    [RequirePermission("Users", "Create")]
    [HttpPost]
    public async Task<ActionResult<UserDetailsDto>> Create(CreateUserDto dto) => FromResult(await _users.CreateAsync(dto));

    /// <summary>
    /// The route id replaces any Id in the body, so the URL decides which user is updated.
    /// </summary>
    [RequirePermission("Users", "Update")]
    [HttpPut("{id:guid}")]
    public async Task<ActionResult<UserDetailsDto>> Update(Guid id, UpdateUserDto dto) =>
        FromResult(await _users.UpdateAsync(dto with { Id = id }));

    /// <summary>
    /// The same override sets UserId, so a body cannot aim the password change at another user.
    /// </summary>
    [RequirePermission("Users", "Update")]
    [HttpPut("{id:guid}/password")]
    public async Task<ActionResult<bool>> ChangePassword(Guid id, ChangePasswordDto dto) =>
        FromResult(await _users.ChangePasswordAsync(dto with { UserId = id }));

    [RequirePermission("Users", "Update")]
    [HttpPost("{id:guid}/unlock")]
    public async Task<ActionResult<bool>> Unlock(Guid id) => FromResult(await _users.UnlockAccountAsync(id));

    /// <summary>
    /// The body is a single flag, read from UserActiveRequest.IsActive.
    /// </summary>
    [RequirePermission("Users", "Update")]
    [HttpPut("{id:guid}/active")]
    public async Task<ActionResult<bool>> SetActive(Guid id, UserActiveRequest request) =>
        FromResult(await _users.SetActiveStatusAsync(id, request.IsActive));

    [RequirePermission("Users", "Delete")]
    [HttpDelete("{id:guid}")]
    public async Task<ActionResult<bool>> Delete(Guid id) => FromResult(await _users.DeleteAsync(id));

    /// <summary>A development tool: every password becomes the test default. Absent outside Development.</summary>
    [Authorize(Roles = TenantProvisioningService.AdministratorRole)]
    [HttpPost("reset-all-passwords")]
    public async Task<ActionResult<ResetAllPasswordsResultDto>> ResetAllPasswords([FromServices] IWebHostEnvironment environment) =>
        environment.IsDevelopment() ? FromResult(await _users.ResetAllPasswordsToTestDefaultAsync()) : NotFound();
}

/// <summary>
/// Body for SetActive: true activates the account, false deactivates it.
/// </summary>
public record UserActiveRequest(bool IsActive);
