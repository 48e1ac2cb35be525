/*
 * Every call takes an optional CancellationToken. InitializeAsync and StartTrialAsync both return
 * InitializeStandaloneSetupResultDto. The licence and migration apply calls report their outcome
 * as an (Ok, Error) tuple instead of a DTO.
 */
using System.Net.Http.Json;
using System.Text.Json;
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

/// <summary>
/// Client calls for the standalone setup surface: status, migrations, licence validation,
/// licence apply, first-run initialization, trial start and activation challenge.
/// </summary>
public interface IStandaloneSetupClient
{
    Task<StandaloneSetupStatusDto?> GetStatusAsync(CancellationToken cancellationToken = default);

    Task<StandaloneMigrationStatusDto?> GetMigrationStatusAsync(CancellationToken cancellationToken = default);

    Task<InitializeStandaloneSetupResultDto?> InitializeAsync(InitializeStandaloneSetupDto dto, CancellationToken cancellationToken = default);

    Task<InitializeStandaloneSetupResultDto?> StartTrialAsync(StartStandaloneTrialDto dto, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the raw licence key and returns a VerifiedStandaloneLicenseDto. It is kept apart from
    /// ApplyLicenseAsync, which takes the same key and returns only the (Ok, Error) tuple.
    /// </summary>
    Task<VerifiedStandaloneLicenseDto?> ValidateLicenseAsync(string licenseKey, CancellationToken cancellationToken = default);

    Task<(bool Ok, string? Error)> ApplyLicenseAsync(string licenseKey, CancellationToken cancellationToken = default);

    Task<(bool Ok, string? Error)> ApplyMigrationsAsync(CancellationToken cancellationToken = default);

    Task<StandaloneActivationChallengeDto?> GetActivationChallengeAsync(CancellationToken cancellationToken = default);
}
