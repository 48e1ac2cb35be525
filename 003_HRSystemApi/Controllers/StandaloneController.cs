/*
 * Drives the setup of a standalone installation under api/standalone/setup through
 * IStandaloneSetupService. The class has no Authorize attribute, so the status,
 * activation-challenge, licence-validate, initialize and trial actions are open to anonymous
 * callers. Each of them skips tenant resolution, since no tenant may exist yet. The migration,
 * licence-apply and revocation actions instead require the administrator role.
 */
using HRSystem.Application.Attributes;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Infrastructure.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// First-run setup of a standalone installation (anonymous until a tenant exists, then locked),
/// and, for its administrator, licence and migration upkeep.
/// </summary>
[Route("api/standalone/setup")]
public class StandaloneController : ApiControllerBase
{
    private readonly IStandaloneSetupService _setup;

    public StandaloneController(IStandaloneSetupService setup) => _setup = setup;

    /// <summary>
    /// Status and the challenge use Ok directly: their service calls return the DTO itself, with no
    /// failure path here.
    /// </summary>
    [SkipTenantResolution]
    [HttpGet("status")]
    public async Task<ActionResult<StandaloneSetupStatusDto>> Status() => Ok(await _setup.GetStatusAsync());

    [SkipTenantResolution]
    [HttpGet("activation-challenge")]
    public async Task<ActionResult<StandaloneActivationChallengeDto>> ActivationChallenge() =>
        Ok(await _setup.GetActivationChallengeAsync());

    /// <summary>
    /// Synchronous. Only the key string is taken from the body and handed to a validation call,
    /// which is a separate call from license/apply.
    /// </summary>
    [SkipTenantResolution]
    [HttpPost("license/validate")]
    public ActionResult<VerifiedStandaloneLicenseDto> ValidateLicense(ApplyStandaloneLicenseDto dto) =>
        FromResult(_setup.ValidateLicense(dto.LicenseKey));

    /// <summary>
    /// Initialize and StartTrial answer with the same result type, so a client can handle either
    /// path the same way.
    /// </summary>
    [SkipTenantResolution]
    [HttpPost("initialize")]
    public async Task<ActionResult<InitializeStandaloneSetupResultDto>> Initialize(InitializeStandaloneSetupDto dto) =>
        FromResult(await _setup.InitializeAsync(dto));

    [SkipTenantResolution]
    [HttpPost("trial")]
    public async Task<ActionResult<InitializeStandaloneSetupResultDto>> StartTrial(StartStandaloneTrialDto dto) =>
        FromResult(await _setup.StartTrialAsync(dto));

    /// <summary>
    /// From here on, each action needs a signed-in user in the administrator role, and tenant
    /// resolution is no longer skipped.
    /// </summary>
    [Authorize(Roles = TenantProvisioningService.AdministratorRole)]
    [HttpGet("migrations")]
    public async Task<ActionResult<StandaloneMigrationStatusDto>> Migrations() => Ok(await _setup.GetMigrationStatusAsync());

    [Authorize(Roles = TenantProvisioningService.AdministratorRole)]
    [HttpPost("migrations/apply")]
    public async Task<ActionResult<bool>> ApplyMigrations() => FromResult(await _setup.ApplyPendingMigrationsAsync());

    /// <summary>
    /// Takes the same body type as license/validate, but answers with the tenant as it stands after
    /// the key is applied.
    /// </summary>
    [Authorize(Roles = TenantProvisioningService.AdministratorRole)]
    [HttpPost("license/apply")]
    public async Task<ActionResult<TenantDto>> ApplyLicense(ApplyStandaloneLicenseDto dto) =>
        FromResult(await _setup.ApplyLicenseAsync(dto.LicenseKey));

    [Authorize(Roles = TenantProvisioningService.AdministratorRole)]
    [HttpPost("revocations")]
    public async Task<ActionResult<VerifiedRevocationBundleDto>> ImportRevocations(StandaloneRevocationBundleDto dto) =>
        FromResult(await _setup.ImportRevocationBundleAsync(dto));
}
