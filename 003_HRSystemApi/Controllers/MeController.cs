/*
 * Lets the signed-in user read and change their own profile, account and password, or delete their
 * account, with the user id always taken from the token. Profile reads and writes both end in
 * ProfileAsync, which joins the account from IAuthService with the linked employee record when the
 * token carries one.
 */
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Infrastructure.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// The signed-in user's own profile (account plus employee record), account, password and account deletion.
/// </summary>
[Route("api/me")]
[Authorize]
public class MeController : ApiControllerBase
{
    private readonly IAuthService _auth;
    private readonly IEmployeeService _employees;
    private readonly IUserService _users;

    public MeController(IAuthService auth, IEmployeeService employees, IUserService users)
    {
        _auth = auth;
        _employees = employees;
        _users = users;
    }

    [HttpGet("profile")]
    public async Task<ActionResult<MyProfileResponseDto>> GetProfile() => await ProfileAsync(null);

    [HttpPut("profile")]
    public async Task<ActionResult<MyProfileResponseDto>> UpdateProfile(UpdateMyProfileDto dto)
    {
        // A user with no linked employee can change only the account fields, so the phone number
        // and employee code are copied from the profile body into an account update.
        if (CurrentEmployeeId is not { } employeeId)
        {
            var account = await _users.UpdateMyAccountAsync(CurrentUserId, new UpdateMyAccountDto(dto.PhoneNumber, dto.EmployeeCode));
            return account.IsSuccess ? await ProfileAsync(null) : Failure(account.Error, account.Errors, account.ErrorCode);
        }
        // Administrators and holders of the Users.Update permission claim get the extended edit,
        // which the service receives as a flag.
        var extended = User.IsInRole(TenantProvisioningService.AdministratorRole)
                       || User.HasClaim(JwtTokenGenerator.PermissionClaim, "Users.Update");
        var updated = await _employees.UpdateMyProfileAsync(employeeId, dto, extended);
        // The updated employee is handed on so ProfileAsync does not read it again.
        return updated.IsSuccess ? await ProfileAsync(updated.Data) : Failure(updated.Error, updated.Errors, updated.ErrorCode);
    }

    [HttpPut("account")]
    public async Task<ActionResult<UserDetailsDto>> UpdateAccount(UpdateMyAccountDto dto) =>
        FromResult(await _users.UpdateMyAccountAsync(CurrentUserId, dto));

    [HttpPost("change-password")]
    public async Task<ActionResult<bool>> ChangePassword(ChangeMyPasswordDto dto) =>
        FromResult(await _users.ChangeOwnPasswordAsync(CurrentUserId, dto));

    [HttpPost("delete-account")]
    public async Task<ActionResult<DeleteMyAccountResponseDto>> DeleteAccount(DeleteMyAccountDto dto) =>
        FromResult(await _users.DeleteOwnAccountAsync(CurrentUserId, dto));

    private async Task<ActionResult<MyProfileResponseDto>> ProfileAsync(EmployeeDto? employee)
    {
        var user = await _auth.GetCurrentUserAsync(CurrentUserId);
        if (!user.IsSuccess)
            return Failure(user.Error, user.Errors, user.ErrorCode);
        // The record is loaded only when none was passed in and the token names an employee; its
        // Data is used as returned, and a null value makes the first constructor argument below
        // false.
        if (employee is null && CurrentEmployeeId is { } employeeId)
            employee = (await _employees.GetByIdAsync(employeeId)).Data;
        var u = user.Data!;
        // A missing phone number is returned as an empty string.
        return Ok(new MyProfileResponseDto(employee is not null, employee,
            new MyAccountProfileDto(u.Id, u.Email, u.PhoneNumber ?? "", u.EmployeeCode, u.Roles)));
    }
}
