/*
 * Drives first-run setup of a standalone installation: reporting status, initializing or starting
 * a trial, checking and applying pending database migrations, validating and applying a license
 * key, producing an activation challenge and importing a revocation bundle.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Interfaces;

public interface IStandaloneSetupService
{
    Task<StandaloneSetupStatusDto> GetStatusAsync(CancellationToken cancellationToken = default);

    Task<Result<InitializeStandaloneSetupResultDto>> InitializeAsync(InitializeStandaloneSetupDto dto, CancellationToken cancellationToken = default);

    Task<Result<InitializeStandaloneSetupResultDto>> StartTrialAsync(StartStandaloneTrialDto dto, CancellationToken cancellationToken = default);

    Task<StandaloneMigrationStatusDto> GetMigrationStatusAsync(CancellationToken cancellationToken = default);

    Task<Result<bool>> ApplyPendingMigrationsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Synchronous and returns only the verified license, while ApplyLicenseAsync returns the
    /// resulting tenant.
    /// </summary>
    Result<VerifiedStandaloneLicenseDto> ValidateLicense(string licenseKey);

    Task<Result<TenantDto>> ApplyLicenseAsync(string licenseKey, CancellationToken cancellationToken = default);

    Task<StandaloneActivationChallengeDto> GetActivationChallengeAsync(CancellationToken cancellationToken = default);

    Task<Result<VerifiedRevocationBundleDto>> ImportRevocationBundleAsync(StandaloneRevocationBundleDto dto, CancellationToken cancellationToken = default);

    /// <summary>
    /// The only synchronous status check here, answering whether setup is locked.
    /// </summary>
    bool IsSetupLocked();
}
