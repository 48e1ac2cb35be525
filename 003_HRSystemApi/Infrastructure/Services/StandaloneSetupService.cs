/*
 * Runs the one-time setup of a standalone installation and the licence upkeep that follows it.
 * Every call reads the state fresh from StandaloneStateStore. InitializeAsync and StartTrialAsync
 * both refuse once that state holds a tenant id. Otherwise they go through CreateTenantAsync,
 * which creates the tenant through ITenantService and saves its id into the state, and that saved
 * id is what locks setup. Licence calls check a key against the installation id and the revoked
 * and superseded lists kept in the same state. After any change to that licence data they save the
 * state and invalidate the entitlement provider. Migration runs do the master catalog first and
 * then each tenant in turn.
 */
using System.Reflection;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace HRSystem.Infrastructure.Services;

/// <summary>
/// First-run setup of a standalone installation: one tenant on the local database server, made
/// either with a verified licence key or as a 14-day trial. Once a tenant exists, setup is locked.
/// </summary>
public class StandaloneSetupService : IStandaloneSetupService
{
    /// <summary>
    /// The store holds no cached state, so each method calls Load and sees whatever was last saved,
    /// including changes made by another request.
    /// </summary>
    private readonly StandaloneStateStore _store;
    private readonly IStandaloneLicenseService _licenses;
    private readonly IStandaloneEntitlementProvider _entitlement;
    private readonly ITenantService _tenants;
    private readonly ITenantProvisioningService _provisioning;
    private readonly IMasterDatabaseMigrator _migrator;
    private readonly MasterDbContext _master;
    private readonly StandaloneSetupOptions _options;
    private readonly DeploymentOptions _deployment;

    public StandaloneSetupService(StandaloneStateStore store, IStandaloneLicenseService licenses,
        IStandaloneEntitlementProvider entitlement, ITenantService tenants, ITenantProvisioningService provisioning,
        IMasterDatabaseMigrator migrator, MasterDbContext master, IOptions<StandaloneSetupOptions> options,
        IOptions<DeploymentOptions> deployment)
    {
        _store = store;
        _licenses = licenses;
        _entitlement = entitlement;
        _tenants = tenants;
        _provisioning = provisioning;
        _migrator = migrator;
        _master = master;
        _options = options.Value;
        _deployment = deployment.Value;
    }

    public async Task<StandaloneSetupStatusDto> GetStatusAsync(CancellationToken cancellationToken = default)
    {
        var state = _store.Load();
        // Setup is reported as done only if the stored tenant id still matches a row in the master
        // Tenants table. A state file whose tenant row is gone reports false here, although
        // IsSetupLocked still returns true.
        var tenant = state.TenantId is { } id
            ? await _master.Tenants.AsNoTracking().FirstOrDefaultAsync(t => t.Id == id, cancellationToken)
            : null;
        // The version falls back to "1.0.0" when there is no entry assembly or it has no version.
        return new StandaloneSetupStatusDto(tenant is not null, false, tenant?.Domain, tenant?.Name,
            _deployment.GetModeKind().ToString(),
            Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "1.0.0");
    }

    public async Task<Result<InitializeStandaloneSetupResultDto>> InitializeAsync(InitializeStandaloneSetupDto dto, CancellationToken cancellationToken = default)
    {
        // The lock is checked before verification, so a finished installation rejects any key
        // without calling the licence service.
        if (IsSetupLocked())
            return Result<InitializeStandaloneSetupResultDto>.Failure("Standalone setup has already been completed.");

        var state = _store.Load();
        var verified = _licenses.Verify(dto.LicenseKey, state.InstallationId, state.RevokedLicenseIds, state.SupersededFingerprints);
        if (!verified.IsSuccess)
            return Result<InitializeStandaloneSetupResultDto>.Failure(verified.Error!);

        var license = verified.Data!;
        // The same state object is passed in, and CreateTenantAsync sets the tenant id on it and
        // saves it. The key added below then lands in the same object, so the file ends up with
        // both changes.
        var result = await CreateTenantAsync(dto.CompanyName, dto.Domain, dto.AdminEmail, dto.AdminPassword,
            dto.DatabaseServer, dto.DatabaseName, license.Plan, license.ExpireDate, license.MaxEmployees, state);
        // The key is stored only after the tenant exists. If creation fails, the state keeps no
        // key and no tenant id, so setup can be tried again.
        if (result.IsSuccess)
        {
            state.LicenseKey = license.RawToken;
            _store.Save(state);
            _entitlement.Invalidate();
        }
        return result;
    }

    /// <summary>
    /// Both early failures are wrapped in completed tasks and the trial path returns
    /// CreateTenantAsync's task directly. No licence key is saved and the entitlement provider is
    /// not invalidated. The plan comes from TrialDefaults, the expiry is computed at call time and
    /// the employee limit is passed as null.
    /// </summary>
    public Task<Result<InitializeStandaloneSetupResultDto>> StartTrialAsync(StartStandaloneTrialDto dto, CancellationToken cancellationToken = default)
    {
        if (IsSetupLocked())
            return Task.FromResult(Result<InitializeStandaloneSetupResultDto>.Failure("Standalone setup has already been completed."));
        // This is checked after the lock, so a finished installation reports that setup is
        // complete rather than that trials are off.
        if (!_options.AllowTrialSetup)
            return Task.FromResult(Result<InitializeStandaloneSetupResultDto>.Failure("Trial setup is not allowed on this installation."));

        return CreateTenantAsync(dto.CompanyName, dto.Domain, dto.AdminEmail, dto.AdminPassword, dto.DatabaseServer,
            dto.DatabaseName, TrialDefaults.Plan, TrialDefaults.CalculateExpireDateUtc(), null, _store.Load());
    }

    public async Task<StandaloneMigrationStatusDto> GetMigrationStatusAsync(CancellationToken cancellationToken = default)
    {
        // This reads tenant rows only and asks no tenant database anything. Each tenant is listed
        // with an empty string array, and the leading flag is always true.
        var tenants = await _master.Tenants.AsNoTracking().ToListAsync(cancellationToken);
        return new StandaloneMigrationStatusDto(true,
            tenants.Select(t => new TenantMigrationStatusDto(t.Id, t.Name, Array.Empty<string>())).ToList());
    }

    public async Task<Result<bool>> ApplyPendingMigrationsAsync(CancellationToken cancellationToken = default)
    {
        // The master schema is migrated first. If it fails, no tenant is touched.
        var master = await _migrator.ApplyPendingAsync(cancellationToken);
        if (!master.IsSuccess)
            return Result<bool>.Failure(master.Error!);
        // Tenants are migrated one after another. The first failure returns that tenant's Result
        // and skips the rest, while tenants done before it stay migrated.
        foreach (var tenantId in await _master.Tenants.Select(t => t.Id).ToListAsync(cancellationToken))
        {
            var applied = await _provisioning.ApplyMigrationsAsync(tenantId);
            if (!applied.IsSuccess)
                return applied;
        }
        return Result<bool>.Success(true);
    }

    /// <summary>
    /// This checks a key with the same inputs as ApplyLicenseAsync but saves nothing and changes no
    /// tenant.
    /// </summary>
    public Result<VerifiedStandaloneLicenseDto> ValidateLicense(string licenseKey)
    {
        var state = _store.Load();
        return _licenses.Verify(licenseKey, state.InstallationId, state.RevokedLicenseIds, state.SupersededFingerprints);
    }

    public async Task<Result<TenantDto>> ApplyLicenseAsync(string licenseKey, CancellationToken cancellationToken = default)
    {
        var state = _store.Load();
        // A licence can only update an existing tenant, so a state without a tenant id fails
        // before any verification.
        if (state.TenantId is not { } tenantId)
            return Result<TenantDto>.Failure("Standalone setup has not been completed yet.");

        var verified = _licenses.Verify(licenseKey, state.InstallationId, state.RevokedLicenseIds, state.SupersededFingerprints);
        if (!verified.IsSuccess)
            return Result<TenantDto>.Failure(verified.Error!);

        var license = verified.Data!;
        // The tenant is fetched only to keep its current name, because UpdateTenantDto carries the
        // name together with the plan, expiry and employee limit.
        var tenant = await _tenants.GetTenantByIdAsync(tenantId);
        if (!tenant.IsSuccess)
            return tenant;
        var updated = await _tenants.UpdateTenantAsync(
            new UpdateTenantDto(tenantId, tenant.Data!.Name, license.Plan, license.ExpireDate, license.MaxEmployees));
        if (!updated.IsSuccess)
            return updated;

        // When a different key replaces the stored one, the old key's fingerprint goes into
        // SupersededFingerprints, and later Verify calls receive it in that list. Reapplying the
        // same key, or applying a first key when none is stored, adds nothing.
        if (!string.IsNullOrWhiteSpace(state.LicenseKey) && state.LicenseKey != license.RawToken)
            state.SupersededFingerprints.Add(StandaloneLicenseService.Fingerprint(state.LicenseKey));
        state.LicenseKey = license.RawToken;
        _store.Save(state);
        _entitlement.Invalidate();
        return updated;
    }

    /// <summary>
    /// Load creates the state file, with a new installation id, if none exists yet. The challenge
    /// therefore always carries the id that later key checks will use.
    /// </summary>
    public Task<StandaloneActivationChallengeDto> GetActivationChallengeAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(new StandaloneActivationChallengeDto(_store.Load().InstallationId,
            LicenseSecurityConstants.CurrentSchemaVersion.ToString()));

    /// <summary>
    /// On a verified bundle, its ids are merged with UnionWith: duplicates collapse and earlier
    /// revocations stay. A failed verification leaves the state untouched and is returned as it is.
    /// </summary>
    public Task<Result<VerifiedRevocationBundleDto>> ImportRevocationBundleAsync(StandaloneRevocationBundleDto dto, CancellationToken cancellationToken = default)
    {
        var verified = _licenses.VerifyRevocationBundle(dto.SignedBundle);
        if (verified.IsSuccess)
        {
            var state = _store.Load();
            state.RevokedLicenseIds.UnionWith(verified.Data!.RevokedLicenseIds);
            _store.Save(state);
            _entitlement.Invalidate();
        }
        return Task.FromResult(verified);
    }

    /// <summary>
    /// Locked means only that the file holds a tenant id. Whether that tenant row exists is not
    /// checked.
    /// </summary>
    public bool IsSetupLocked() => _store.Load().TenantId.HasValue;

    private async Task<Result<InitializeStandaloneSetupResultDto>> CreateTenantAsync(string companyName, string domain,
        string adminEmail, string adminPassword, string? databaseServer, string? databaseName,
        Domain.Enums.SubscriptionPlan plan, DateTime? expireDate, int? maxEmployees, StandaloneState state)
    {
        // Credentials are checked before anything is created, so a blank admin leaves no tenant
        // behind.
        if (string.IsNullOrWhiteSpace(adminEmail) || string.IsNullOrWhiteSpace(adminPassword))
            return Result<InitializeStandaloneSetupResultDto>.Failure("Admin email and password are required");

        // If no database name is given, one is derived from the letters and digits of the domain.
        // For example, "acme-hr.local" gives the token "acmehrlocal" and the name
        // "HRSystem_acmehrlocal". A null domain, or one with no letters or digits, gives
        // "HRSystem_Standalone". A blank server falls back to DefaultDatabaseServer.
        var token = new string((domain ?? string.Empty).Where(char.IsLetterOrDigit).ToArray());
        var created = await _tenants.CreateTenantAsync(new CreateTenantDto(
            companyName, domain ?? string.Empty,
            string.IsNullOrWhiteSpace(databaseName) ? $"HRSystem_{(token.Length > 0 ? token : "Standalone")}" : databaseName.Trim(),
            string.Empty, string.Empty,
            string.IsNullOrWhiteSpace(databaseServer) ? _options.DefaultDatabaseServer : databaseServer.Trim(),
            plan, expireDate, maxEmployees, adminEmail.Trim(), adminPassword));
        if (!created.IsSuccess)
            return Result<InitializeStandaloneSetupResultDto>.Failure(created.Error!);

        // Saving the tenant id is the step that locks setup. It is written here, before
        // InitializeAsync adds the licence key.
        state.TenantId = created.Data!.Id;
        state.TenantDomain = created.Data.Domain;
        _store.Save(state);
        return Result<InitializeStandaloneSetupResultDto>.Success(
            new InitializeStandaloneSetupResultDto(created.Data.Id, created.Data.Domain, adminEmail.Trim()));
    }
}
