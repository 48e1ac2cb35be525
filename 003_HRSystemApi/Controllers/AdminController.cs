/*
 * Exposes super-admin endpoints that skip tenant resolution: sign-in, the admin's own account,
 * applying pending database migrations, and listing, issuing and revoking standalone licences.
 * Each action hands a service's Result to FromResult, so failures share the base class's 400 or
 * 404 shape.
 */
using HRSystem.Application.Attributes;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Infrastructure.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Super admins: sign-in, their own account, maintenance across tenants and standalone licences.
/// </summary>
[Route("api/admin")]
[SkipTenantResolution]
[Authorize(Roles = JwtTokenGenerator.SuperAdminRole)]
public class AdminController : ApiControllerBase
{
    private readonly IAdminAuthService _adminAuth;

    public AdminController(IAdminAuthService adminAuth) => _adminAuth = adminAuth;

    /// <summary>
    /// This is the only action open without a token, overriding the class-wide super admin role.
    /// </summary>
    [AllowAnonymous]
    [HttpPost("login")]
    public async Task<ActionResult<AdminAuthResponseDto>> Login(AdminLoginDto dto) =>
        FromResult(await _adminAuth.LoginAsync(dto.Email, dto.Password));

    [HttpGet("me")]
    public async Task<ActionResult<AdminUserDto>> Me() => FromResult(await _adminAuth.GetCurrentAdminAsync(CurrentAdminId));

    /// <summary>
    /// Services other than admin auth are injected per action with FromServices.
    /// </summary>
    [HttpPost("maintenance/apply-migrations")]
    public async Task<ActionResult<bool>> ApplyMigrations([FromServices] IStandaloneSetupService setup) =>
        FromResult(await setup.ApplyPendingMigrationsAsync());

    [HttpGet("licenses")]
    public async Task<ActionResult<List<StandaloneLicenseDto>>> GetLicenses([FromServices] IStandaloneLicenseService licenses) =>
        FromResult(await licenses.GetAllAsync());

    [HttpPost("licenses")]
    public async Task<ActionResult<StandaloneLicenseDto>> IssueLicense(IssueStandaloneLicenseDto dto,
        [FromServices] IStandaloneLicenseService licenses)
    {
        var admin = await _adminAuth.GetCurrentAdminAsync(CurrentAdminId);
        // The issuing admin's email goes to the licence service, or an empty string when the admin
        // lookup returns no data.
        return FromResult(await licenses.IssueAsync(dto, admin.Data?.Email ?? string.Empty));
    }

    /// <summary>
    /// The guid constraint means a non-guid id matches no route.
    /// </summary>
    [HttpPost("licenses/{id:guid}/revoke")]
    public async Task<ActionResult<bool>> RevokeLicense(Guid id, [FromServices] IStandaloneLicenseService licenses) =>
        FromResult(await licenses.RevokeAsync(id));
}
