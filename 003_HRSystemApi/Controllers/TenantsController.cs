/*
 * Manages tenants under api/tenants, forwarding each action to one ITenantService call. The class
 * skips tenant resolution and requires the super admin role. Validate, GetPublic and TrialSignup
 * override that with AllowAnonymous, so they can be used before anyone signs in. The remaining
 * actions cover listing, lookup, creation, updates, activation and suspension, as well as database
 * upkeep and seeding for a chosen tenant.
 */
using HRSystem.Application.Attributes;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Infrastructure.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Tenant lookups before sign-in (anonymous), the cloud trial sign-up, and tenant administration
/// by super admins.
/// </summary>
[Route("api/tenants")]
[SkipTenantResolution]
[Authorize(Roles = JwtTokenGenerator.SuperAdminRole)]
public class TenantsController : ApiControllerBase
{
    /// <summary>
    /// The single service behind every action, including the anonymous ones.
    /// </summary>
    private readonly ITenantService _tenants;

    public TenantsController(ITenantService tenants) => _tenants = tenants;

    /// <summary>
    /// AllowAnonymous lifts the class-level role requirement for this action only.
    /// </summary>
    [AllowAnonymous]
    [HttpGet("validate/{domain}")]
    public async Task<ActionResult<TenantValidationDto>> Validate(string domain) =>
        FromResult(await _tenants.ValidateTenantDomainAsync(domain));

    [AllowAnonymous]
    [HttpGet("public/{domain}")]
    public async Task<ActionResult<TenantPublicDto>> GetPublic(string domain) =>
        FromResult(await _tenants.GetPublicTenantInfoAsync(domain));

    /// <summary>
    /// Anonymous, so anyone can start a trial sign-up; the service decides what the DTO must
    /// contain.
    /// </summary>
    [AllowAnonymous]
    [HttpPost("trial-signup")]
    public async Task<ActionResult<TenantDto>> TrialSignup(TrialSignupDto dto) =>
        FromResult(await _tenants.CreateTrialSignupAsync(dto));

    [HttpGet]
    public async Task<ActionResult<List<TenantDto>>> GetAll() => FromResult(await _tenants.GetAllTenantsAsync());

    [HttpGet("{id:guid}")]
    public async Task<ActionResult<TenantDto>> GetById(Guid id) => FromResult(await _tenants.GetTenantByIdAsync(id));

    [HttpGet("by-domain/{domain}")]
    public async Task<ActionResult<TenantDto>> GetByDomain(string domain) => FromResult(await _tenants.GetTenantByDomainAsync(domain));

    [HttpPost]
    public async Task<ActionResult<TenantDto>> Create(CreateTenantDto dto) => FromResult(await _tenants.CreateTenantAsync(dto));

    /// <summary>
    /// The with expression replaces any Id in the body with the route id, so the URL always decides
    /// which tenant is updated.
    /// </summary>
    [HttpPut("{id:guid}")]
    public async Task<ActionResult<TenantDto>> Update(Guid id, UpdateTenantDto dto) =>
        FromResult(await _tenants.UpdateTenantAsync(dto with { Id = id }));

    /// <summary>
    /// Calls the same service method with the same DTO as Update, so the plan route accepts any
    /// field that Update does.
    /// </summary>
    [HttpPut("{id:guid}/plan")]
    public async Task<ActionResult<TenantDto>> UpdatePlan(Guid id, UpdateTenantDto dto) =>
        FromResult(await _tenants.UpdateTenantAsync(dto with { Id = id }));

    [HttpPost("{id:guid}/activate")]
    public async Task<ActionResult<bool>> Activate(Guid id) => FromResult(await _tenants.ActivateTenantAsync(id));

    [HttpPost("{id:guid}/suspend")]
    public async Task<ActionResult<bool>> Suspend(Guid id) => FromResult(await _tenants.SuspendTenantAsync(id));

    /// <summary>
    /// Applies the database migrations for the tenant named by id, not for the caller's tenant,
    /// since tenant resolution is skipped.
    /// </summary>
    [HttpPost("{id:guid}/update-database")]
    public async Task<ActionResult<bool>> UpdateDatabase(Guid id) => FromResult(await _tenants.ApplyMigrationsAsync(id));

    [HttpPost("{id:guid}/reseed-permissions")]
    public async Task<ActionResult<bool>> ReseedPermissions(Guid id) => FromResult(await _tenants.ReseedPermissionsAsync(id));

    /// <summary>
    /// Seeding takes admin details in the body, while reseeding permissions takes none.
    /// </summary>
    [HttpPost("{id:guid}/seed-admin")]
    public async Task<ActionResult<bool>> SeedAdmin(Guid id, SeedTenantAdminDto dto) =>
        FromResult(await _tenants.SeedTenantDataAsync(id, dto));

    /// <summary>
    /// dto is nullable, so the body may be left out; null is passed to the service as is.
    /// </summary>
    [HttpPost("{id:guid}/reset-database")]
    public async Task<ActionResult<bool>> ResetDatabase(Guid id, SeedTenantAdminDto? dto) =>
        FromResult(await _tenants.ResetTenantDatabaseAsync(id, dto));
}
