/*
 * Manages the tenants of a multi-tenant HR system. It finds tenants by domain or ID, creates them
 * (including cloud trial signups), changes their plan and status, and hands database maintenance
 * to the provisioning service. Every domain goes through NormalizeDomain before any repository
 * lookup, so differently typed forms of one domain find the same tenant. Creation runs in a fixed
 * order: validate, check the domain is unique, build and encrypt a SQL Server connection string,
 * provision the database, save the tenant record, seed data, strip role permissions down to the
 * plan, then clear the plan feature cache. Expected problems come back as failed Result values,
 * while unexpected exceptions in create, update, activate and suspend are logged and rethrown.
 */
using System.Data.Common;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace HRSystem.Application.Services;

public class TenantService : ITenantService
{
    private readonly ITenantRepository _tenantRepository;
    private readonly IEncryptionService _encryptionService;
    private readonly ITenantProvisioningService _provisioningService;
    private readonly IPlanFeatureService _planFeatureService;
    private readonly ITenantEmployeeCountProvider _employeeCountProvider;
    /// <summary>
    /// Read through .Value on each CreateTrialSignupAsync call, which decides whether trial signup
    /// is allowed and which database server and credentials trial tenants get.
    /// </summary>
    private readonly IOptions<CloudTrialOptions> _cloudTrialOptions;
    private readonly ILogger<TenantService> _logger;

    public TenantService(
        ITenantRepository tenantRepository,
        IEncryptionService encryptionService,
        ITenantProvisioningService provisioningService,
        IPlanFeatureService planFeatureService,
        ITenantEmployeeCountProvider employeeCountProvider,
        IOptions<CloudTrialOptions> cloudTrialOptions,
        ILogger<TenantService> logger)
    {
        _tenantRepository = tenantRepository;
        _encryptionService = encryptionService;
        _provisioningService = provisioningService;
        _planFeatureService = planFeatureService;
        // Used only by MapToDtoAsync. If this provider fails, the count falls back to zero instead
        // of failing the whole read.
        _employeeCountProvider = employeeCountProvider;
        _cloudTrialOptions = cloudTrialOptions;
        _logger = logger;
    }

    /// <summary>
    /// Always returns Success, even for a blank or unknown domain. Callers must read Exists,
    /// IsActive, IsExpired and ErrorMessage from the DTO, not IsSuccess.
    /// </summary>
    public async Task<Result<TenantValidationDto>> ValidateTenantDomainAsync(string domain)
    {
        var normalizedDomain = NormalizeDomain(domain);

        _logger.LogInformation("Validating tenant domain: {Domain}", normalizedDomain);

        if (string.IsNullOrWhiteSpace(normalizedDomain))
        {
            return Result<TenantValidationDto>.Success(new TenantValidationDto(
                Exists: false, IsActive: false, IsExpired: false, TenantName: null,
                ErrorMessage: "Domain cannot be empty"));
        }

        var tenant = await _tenantRepository.GetByDomainAsync(normalizedDomain);
        if (tenant == null)
        {
            return Result<TenantValidationDto>.Success(new TenantValidationDto(
                Exists: false, IsActive: false, IsExpired: false, TenantName: null,
                ErrorMessage: $"Tenant with domain '{normalizedDomain}' not found"));
        }

        // Suspension is checked first. An inactive tenant whose subscription has also lapsed gets
        // the suspended message, though IsExpired in the DTO still reports true.
        string? errorMessage = null;
        if (!tenant.IsActive)
            errorMessage = "Tenant is suspended. Please contact support.";
        else if (tenant.IsSubscriptionExpired())
            errorMessage = "Tenant subscription has expired. Please renew your subscription.";

        return Result<TenantValidationDto>.Success(new TenantValidationDto(
            Exists: true,
            IsActive: tenant.IsActive,
            IsExpired: tenant.IsSubscriptionExpired(),
            TenantName: tenant.Name,
            ErrorMessage: errorMessage));
    }

    /// <summary>
    /// Unlike ValidateTenantDomainAsync, a blank or unknown domain gives a failed Result here.
    /// </summary>
    public async Task<Result<TenantPublicDto>> GetPublicTenantInfoAsync(string domain)
    {
        var normalizedDomain = NormalizeDomain(domain);

        _logger.LogInformation("Getting public tenant info: {Domain}", normalizedDomain);

        if (string.IsNullOrWhiteSpace(normalizedDomain))
            return Result<TenantPublicDto>.Failure("Domain cannot be empty");

        var tenant = await _tenantRepository.GetByDomainAsync(normalizedDomain);
        if (tenant == null)
            return Result<TenantPublicDto>.Failure($"Tenant with domain '{normalizedDomain}' not found");

        // The public IsActive flag combines both checks, so a tenant that is active but past its
        // expire date is reported as inactive.
        return Result<TenantPublicDto>.Success(new TenantPublicDto(
            Id: tenant.Id,
            Name: tenant.Name,
            Domain: tenant.Domain,
            PlanName: tenant.Plan.ToString(),
            IsActive: tenant.IsActive && !tenant.IsSubscriptionExpired()));
    }

    public async Task<Result<TenantDto>> GetTenantByDomainAsync(string domain)
    {
        var normalizedDomain = NormalizeDomain(domain);
        if (string.IsNullOrWhiteSpace(normalizedDomain))
        {
            return Result<TenantDto>.Failure("Domain cannot be empty");
        }

        _logger.LogInformation("Getting tenant by domain: {Domain}", normalizedDomain);

        var tenant = await _tenantRepository.GetByDomainAsync(normalizedDomain);
        if (tenant == null)
        {
            return Result<TenantDto>.Failure($"Tenant with domain '{normalizedDomain}' not found");
        }

        return Result<TenantDto>.Success(await MapToDtoAsync(tenant));
    }

    public async Task<Result<TenantDto>> GetTenantByIdAsync(Guid tenantId)
    {
        if (tenantId == Guid.Empty)
        {
            return Result<TenantDto>.Failure("Tenant ID cannot be empty");
        }

        _logger.LogInformation("Getting tenant by ID: {TenantId}", tenantId);

        var tenant = await _tenantRepository.GetByIdAsync(tenantId);
        if (tenant == null)
        {
            return Result<TenantDto>.Failure($"Tenant with ID '{tenantId}' not found");
        }

        return Result<TenantDto>.Success(await MapToDtoAsync(tenant));
    }

    /// <summary>
    /// Tenants are mapped one after another, and each mapping makes its own employee count call, so
    /// N tenants cost N provider calls.
    /// </summary>
    public async Task<Result<List<TenantDto>>> GetAllTenantsAsync()
    {
        _logger.LogInformation("Getting all tenants");

        var tenants = await _tenantRepository.GetAllAsync();
        var tenantDtos = new List<TenantDto>();
        foreach (var tenant in tenants)
        {
            tenantDtos.Add(await MapToDtoAsync(tenant));
        }

        return Result<List<TenantDto>>.Success(tenantDtos);
    }

    /// <summary>
    /// Server configuration is checked before any user input. Only then are the signup fields
    /// validated and turned into a CreateTenantDto, with the plan, expiry and database credentials
    /// fixed by the server rather than the caller.
    /// </summary>
    public async Task<Result<TenantDto>> CreateTrialSignupAsync(TrialSignupDto dto)
    {
        var trialOptions = _cloudTrialOptions.Value;
        if (!trialOptions.Enabled)
        {
            return Result<TenantDto>.Failure("Trial signup is not available on this server");
        }

        if (string.IsNullOrWhiteSpace(trialOptions.DatabaseServer))
        {
            return Result<TenantDto>.Failure("Trial signup is not configured (missing database server)");
        }

        if (string.IsNullOrWhiteSpace(dto.CompanyName))
        {
            return Result<TenantDto>.Failure("Company name is required");
        }

        if (string.IsNullOrWhiteSpace(dto.Domain))
        {
            return Result<TenantDto>.Failure("Domain is required");
        }

        if (string.IsNullOrWhiteSpace(dto.AdminEmail))
        {
            return Result<TenantDto>.Failure("Admin email is required");
        }

        // The 8-character minimum counts the untrimmed password, so spaces count toward the
        // length.
        if (string.IsNullOrWhiteSpace(dto.AdminPassword) || dto.AdminPassword.Length < 8)
        {
            return Result<TenantDto>.Failure("Admin password must be at least 8 characters");
        }

        var normalizedDomain = NormalizeDomain(dto.Domain);
        // With no database name given, one is built from the normalized domain. For example,
        // "acme-hr.example.com" gives "HRSystem_acmehrexamplecom", and a domain with no letters or
        // digits gives "HRSystem_Trial".
        var databaseName = string.IsNullOrWhiteSpace(dto.DatabaseName)
            ? $"HRSystem_{SanitizeDatabaseToken(normalizedDomain)}"
            : dto.DatabaseName.Trim();

        _logger.LogInformation("Creating cloud trial tenant for domain {Domain}", normalizedDomain);

        // MaxEmployees is passed as null so that ResolveMaxEmployeesForPlan applies the trial
        // plan's own limit. The admin email is trimmed but the password is passed as typed.
        var createDto = new CreateTenantDto(
            Name: dto.CompanyName.Trim(),
            Domain: normalizedDomain,
            DatabaseName: databaseName,
            UserName: trialOptions.DatabaseUser,
            Password: trialOptions.DatabasePassword,
            DatabaseServer: trialOptions.DatabaseServer.Trim(),
            Plan: TrialDefaults.Plan,
            ExpireDate: TrialDefaults.CalculateExpireDateUtc(),
            MaxEmployees: null,
            AdminEmail: dto.AdminEmail.Trim(),
            AdminPassword: dto.AdminPassword);

        // CreateTenantAsync validates the input again and also enforces domain uniqueness, so a
        // trial signup for a domain already in use fails there.
        return await CreateTenantAsync(createDto);
    }

    /// <summary>
    /// The order of steps matters. The database is provisioned before the tenant row is saved, so a
    /// failed provisioning leaves no record behind. Seeding and the plan permission strip need the
    /// saved tenant's Id.
    /// </summary>
    public async Task<Result<TenantDto>> CreateTenantAsync(CreateTenantDto dto)
    {
        _logger.LogInformation("Creating new tenant: {TenantName}", dto.Name);

        // Validate
        if (string.IsNullOrWhiteSpace(dto.Name))
        {
            return Result<TenantDto>.Failure("Tenant name is required");
        }

        var normalizedDomain = NormalizeDomain(dto.Domain);
        if (string.IsNullOrWhiteSpace(normalizedDomain))
        {
            return Result<TenantDto>.Failure("Domain is required");
        }

        if (string.IsNullOrWhiteSpace(dto.DatabaseName))
        {
            return Result<TenantDto>.Failure("Database name is required");
        }

        if (string.IsNullOrWhiteSpace(dto.DatabaseServer))
        {
            return Result<TenantDto>.Failure("Database server is required");
        }

        // This compares against today's UTC date. An expire date equal to today passes, and only
        // dates before today are rejected.
        if (dto.ExpireDate.HasValue && dto.ExpireDate.Value < DateTime.UtcNow.Date)
        {
            return Result<TenantDto>.Failure("Expire date must be in the future");
        }

        // Check if domain already exists
        var domainExists = await _tenantRepository.DomainExistsAsync(normalizedDomain);
        if (domainExists)
        {
            return Result<TenantDto>.Failure($"Domain '{normalizedDomain}' is already in use");
        }

        try
        {
            // Build encrypted connection string
            var plainConnectionString = BuildConnectionString(
                dto.DatabaseServer, 
                dto.DatabaseName, 
                dto.UserName, 
                dto.Password);
            // Only the encrypted form is kept on the entity, so anything that reads
            // Tenant.ConnectionString must decrypt it through the same encryption service.
            var encryptedConnectionString = _encryptionService.Encrypt(plainConnectionString);

            // Create tenant
            var tenant = new Tenant
            {
                Name = dto.Name,
                Domain = normalizedDomain,
                ConnectionString = encryptedConnectionString,
                Plan = dto.Plan,
                MaxEmployees = PlanFeatures.ResolveMaxEmployeesForPlan(dto.Plan, dto.MaxEmployees),
                ExpireDate = dto.ExpireDate,
                IsActive = true,
                CreatedAt = DateTime.UtcNow
            };

            // Provision database
            _logger.LogInformation("Provisioning database for tenant: {TenantName}", dto.Name);
            // Provisioning errors are turned into a failed Result carrying the innermost exception
            // message instead of being rethrown. At this point nothing has been saved yet.
            try
            {
                var provisioningResult = await _provisioningService.ProvisionTenantDatabaseAsync(tenant);
                var provisioned = provisioningResult;
                if (!provisioned)
                {
                    _logger.LogError("Failed to provision database for tenant: {TenantName}", dto.Name);
                    return Result<TenantDto>.Failure(
                        "Failed to provision tenant database. Ensure SQL Server Express (SQLEXPRESS) is running and can create databases.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to provision database for tenant: {TenantName}", dto.Name);
                return Result<TenantDto>.Failure(ex.GetBaseException().Message);
            }

            // Save to master database
            var savedTenant = await _tenantRepository.AddAsync(tenant);

            // Seed initial data for tenant (optionally with admin user)
            _logger.LogInformation("Seeding initial data for tenant: {TenantId}", savedTenant.Id);
            // An admin user is seeded only when both email and password are non-blank. Otherwise
            // the data is seeded without an admin.
            var seedingResult = !string.IsNullOrWhiteSpace(dto.AdminEmail) && !string.IsNullOrWhiteSpace(dto.AdminPassword)
                ? await _provisioningService.SeedTenantDataAsync(savedTenant.Id, dto.AdminEmail, dto.AdminPassword)
                : await _provisioningService.SeedTenantDataAsync(savedTenant.Id);
            // The tenant row and database already exist at this point, so this failure leaves a
            // saved tenant without an admin. The permission strip and cache invalidation below are
            // skipped. The message sends the user to SeedTenantDataAsync, through Seed Admin, to
            // finish the setup.
            if (!seedingResult.IsSuccess)
            {
                _logger.LogError(
                    "Tenant {TenantId} was created but admin seeding failed: {Error}",
                    savedTenant.Id,
                    seedingResult.Error);
                return Result<TenantDto>.Failure(
                    $"Tenant was created, but admin seeding failed: {seedingResult.Error}. Open the tenant and use Seed Admin with an email and password.");
            }

            _logger.LogInformation("Tenant created successfully: {TenantId}", savedTenant.Id);
            // This runs after seeding so that the role permissions just seeded are cut back to
            // what the plan allows. The cache is cleared afterwards so that feature checks read
            // the new tenant's plan.
            await _provisioningService.StripRolePermissionsForPlanAsync(savedTenant.Id, savedTenant.Plan);
            _planFeatureService.InvalidateTenantCache(savedTenant.Id);
            return Result<TenantDto>.Success(await MapToDtoAsync(savedTenant));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating tenant: {TenantName}", dto.Name);
            // A bare throw keeps the original stack trace. Failures from saving, seeding or
            // stripping permissions reach the caller as exceptions, not as Result values.
            throw;
        }
    }

    /// <summary>
    /// The ID is checked first, then the tenant is loaded, and only then is the name validated. So
    /// an unknown ID is reported even when the name is blank.
    /// </summary>
    public async Task<Result<TenantDto>> UpdateTenantAsync(UpdateTenantDto dto)
    {
        _logger.LogInformation("Updating tenant: {TenantId}", dto.Id);

        if (dto.Id == Guid.Empty)
        {
            return Result<TenantDto>.Failure("Tenant ID cannot be empty");
        }

        var tenant = await _tenantRepository.GetByIdAsync(dto.Id);
        if (tenant == null)
        {
            return Result<TenantDto>.Failure($"Tenant with ID '{dto.Id}' not found");
        }

        // Validate
        if (string.IsNullOrWhiteSpace(dto.Name))
        {
            return Result<TenantDto>.Failure("Tenant name is required");
        }

        try
        {
            // The plan is captured before UpdatePlan changes it, so the comparison further down
            // can tell whether the plan really changed.
            var previousPlan = tenant.Plan;

            // Update properties
            tenant.Name = dto.Name;
            tenant.UpdatePlan(dto.Plan);
            // The employee limit is resolved again on every update from the DTO's plan and
            // override, even when the plan stays the same.
            tenant.MaxEmployees = PlanFeatures.ResolveMaxEmployeesForPlan(dto.Plan, dto.MaxEmployees);
            tenant.ExpireDate = dto.ExpireDate;

            await _tenantRepository.UpdateAsync(tenant);
            // The cache is invalidated only after the save succeeds, so the next feature lookup
            // reads the stored plan.
            _planFeatureService.InvalidateTenantCache(dto.Id);

            // Permissions are stripped only when the plan changes. Saving the same plan leaves the
            // existing role permissions untouched.
            if (previousPlan != dto.Plan)
            {
                _logger.LogInformation(
                    "Tenant plan changed from {PreviousPlan} to {NewPlan}: {TenantId}",
                    previousPlan,
                    dto.Plan,
                    dto.Id);
                await _provisioningService.StripRolePermissionsForPlanAsync(dto.Id, dto.Plan);
            }

            _logger.LogInformation("Tenant updated successfully: {TenantId}", dto.Id);
            return Result<TenantDto>.Success(await MapToDtoAsync(tenant));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating tenant: {TenantId}", dto.Id);
            throw;
        }
    }

    public async Task<Result<bool>> ActivateTenantAsync(Guid tenantId)
    {
        _logger.LogInformation("Activating tenant: {TenantId}", tenantId);

        if (tenantId == Guid.Empty)
        {
            return Result<bool>.Failure("Tenant ID cannot be empty");
        }

        var tenant = await _tenantRepository.GetByIdAsync(tenantId);
        if (tenant == null)
        {
            return Result<bool>.Failure($"Tenant with ID '{tenantId}' not found");
        }

        try
        {
            // The entity's Activate method changes the state, and the change is persisted only by
            // the UpdateAsync call that follows.
            tenant.Activate();
            await _tenantRepository.UpdateAsync(tenant);

            _logger.LogInformation("Tenant activated successfully: {TenantId}", tenantId);
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error activating tenant: {TenantId}", tenantId);
            throw;
        }
    }

    /// <summary>
    /// Suspension is refused while any TenantUsers entry is active. The check uses the collection
    /// as the repository returned it, so an empty collection lets the suspension go ahead.
    /// </summary>
    public async Task<Result<bool>> SuspendTenantAsync(Guid tenantId)
    {
        _logger.LogInformation("Suspending tenant: {TenantId}", tenantId);

        if (tenantId == Guid.Empty)
        {
            return Result<bool>.Failure("Tenant ID cannot be empty");
        }

        var tenant = await _tenantRepository.GetByIdAsync(tenantId);
        if (tenant == null)
        {
            return Result<bool>.Failure($"Tenant with ID '{tenantId}' not found");
        }

        // Check if tenant has active users
        if (tenant.TenantUsers.Any(tu => tu.IsActive))
        {
            return Result<bool>.Failure("Cannot suspend tenant that has active users");
        }

        try
        {
            tenant.Suspend();
            await _tenantRepository.UpdateAsync(tenant);

            _logger.LogInformation("Tenant suspended successfully: {TenantId}", tenantId);
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error suspending tenant: {TenantId}", tenantId);
            throw;
        }
    }

    /// <summary>
    /// Only checks that the tenant exists. The provisioning service's result, success or failure,
    /// is passed back unchanged.
    /// </summary>
    public async Task<Result<bool>> ApplyMigrationsAsync(Guid tenantId)
    {
        _logger.LogInformation("Applying migrations for tenant: {TenantId}", tenantId);

        if (tenantId == Guid.Empty)
        {
            return Result<bool>.Failure("Tenant ID cannot be empty");
        }

        var tenant = await _tenantRepository.GetByIdAsync(tenantId);
        if (tenant == null)
        {
            return Result<bool>.Failure($"Tenant with ID '{tenantId}' not found");
        }

        return await _provisioningService.ApplyMigrationsAsync(tenantId);
    }

    /// <summary>
    /// Seeds without admin credentials. If the provisioning service reports no error text, a
    /// generic message takes its place.
    /// </summary>
    public async Task<Result<bool>> ReseedPermissionsAsync(Guid tenantId)
    {
        _logger.LogInformation("Reseeding permissions for tenant: {TenantId}", tenantId);

        if (tenantId == Guid.Empty)
        {
            return Result<bool>.Failure("Tenant ID cannot be empty");
        }

        var tenant = await _tenantRepository.GetByIdAsync(tenantId);
        if (tenant == null)
        {
            return Result<bool>.Failure($"Tenant with ID '{tenantId}' not found");
        }

        var seedResult = await _provisioningService.SeedTenantDataAsync(tenantId);
        if (!seedResult.IsSuccess)
        {
            return Result<bool>.Failure(seedResult.Error ?? "Failed to reseed permissions");
        }

        return Result<bool>.Success(true);
    }

    /// <summary>
    /// The input is validated before the repository is queried, so a bad email or password never
    /// triggers a database read. Only the email is trimmed before seeding.
    /// </summary>
    public async Task<Result<bool>> SeedTenantDataAsync(Guid tenantId, SeedTenantAdminDto dto)
    {
        _logger.LogInformation("Seeding tenant data for tenant: {TenantId}", tenantId);

        if (tenantId == Guid.Empty)
        {
            return Result<bool>.Failure("Tenant ID cannot be empty");
        }

        if (string.IsNullOrWhiteSpace(dto.AdminEmail))
        {
            return Result<bool>.Failure("Admin email is required");
        }

        if (string.IsNullOrWhiteSpace(dto.AdminPassword) || dto.AdminPassword.Length < 8)
        {
            return Result<bool>.Failure("Admin password must be at least 8 characters");
        }

        var tenant = await _tenantRepository.GetByIdAsync(tenantId);
        if (tenant == null)
        {
            return Result<bool>.Failure($"Tenant with ID '{tenantId}' not found");
        }

        var adminEmail = dto.AdminEmail.Trim();

        var seedResult = await _provisioningService.SeedTenantDataAsync(tenantId, adminEmail, dto.AdminPassword);
        if (!seedResult.IsSuccess)
        {
            return Result<bool>.Failure(seedResult.Error ?? "Failed to seed tenant data");
        }

        return Result<bool>.Success(true);
    }

    /// <summary>
    /// The dto is optional. When it is null, both admin fields go to the provisioning service as
    /// null.
    /// </summary>
    public async Task<Result<bool>> ResetTenantDatabaseAsync(Guid tenantId, SeedTenantAdminDto? dto = null)
    {
        _logger.LogWarning("Resetting tenant data and reseeding: {TenantId}", tenantId);

        if (tenantId == Guid.Empty)
        {
            return Result<bool>.Failure("Tenant ID cannot be empty");
        }

        var tenant = await _tenantRepository.GetByIdAsync(tenantId);
        if (tenant == null)
        {
            return Result<bool>.Failure($"Tenant with ID '{tenantId}' not found");
        }

        return await _provisioningService.ResetTenantDatabaseAsync(
            tenantId,
            dto?.AdminEmail,
            dto?.AdminPassword);
    }

    /// <summary>
    /// A failure to read the employee count is logged as a warning, and the count stays at 0, so a
    /// tenant DTO is still returned.
    /// </summary>
    private async Task<TenantDto> MapToDtoAsync(Tenant tenant)
    {
        var employeeCount = 0;
        try
        {
            employeeCount = await _employeeCountProvider.GetActiveEmployeeCountAsync(tenant.Id);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not read employee count for tenant {TenantId}", tenant.Id);
        }

        // MaxEmployees falls back to the plan's default when the tenant has no stored override.
        // The user count is the size of the loaded TenantUsers collection.
        return new TenantDto(
            tenant.Id,
            tenant.Name,
            tenant.Domain,
            tenant.Plan,
            PlanFeatures.GetPlanDisplayName(tenant.Plan),
            tenant.IsActive,
            tenant.CreatedAt,
            tenant.ExpireDate,
            tenant.IsSubscriptionExpired(),
            tenant.TenantUsers.Count,
            tenant.MaxEmployees ?? PlanFeatures.GetMaxEmployees(tenant.Plan),
            employeeCount);
    }

    /// <summary>
    /// SQL authentication is used only when both userName and password are non-empty. Otherwise the
    /// string asks for Windows authentication.
    /// </summary>
    private static string BuildConnectionString(string server, string databaseName, string? userName = null, string? password = null)
    {
        var normalizedServer = NormalizeSqlServer(server);

        // DbConnectionStringBuilder quotes values that contain separators such as ';', so server
        // names and passwords cannot break the key/value format.
        var builder = new DbConnectionStringBuilder
        {
            ["Server"] = normalizedServer,
            ["Database"] = databaseName
        };

        if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
        {
            builder["User Id"] = userName;
            builder["Password"] = password;
        }
        else
        {
            // Use Windows Authentication
            builder["Trusted_Connection"] = "True";
        }

        builder["Encrypt"] = "True";
        // Certificate trust depends on the normalized server. "db.example.net" becomes
        // "tcp:db.example.net,1433" and gets TrustServerCertificate=False, while
        // "localhost\SQLEXPRESS" stays unchanged and gets True.
        builder["TrustServerCertificate"] = normalizedServer.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase) ? "False" : "True";
        builder["MultipleActiveResultSets"] = "True";

        return builder.ConnectionString;
    }

    /// <summary>
    /// Local server forms are returned unchanged. Any other server is prefixed with "tcp:", and
    /// port 1433 is added when no comma port is present.
    /// </summary>
    private static string NormalizeSqlServer(string server)
    {
        var trimmed = server.Trim();
        // hostPart is the text before the first backslash, so the instance name is ignored when
        // deciding whether the server is local.
        var hostPart = trimmed.Split('\\', 2)[0].Trim();
        // Input that already starts with "tcp:" is treated like a local host and returned as is,
        // so the prefix is never added twice.
        var isLocalHost = trimmed.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase)
            || hostPart == "."
            || hostPart == "(local)";

        if (isLocalHost
            || hostPart.Equals("localhost", StringComparison.OrdinalIgnoreCase)
            || hostPart.Equals("127.0.0.1", StringComparison.OrdinalIgnoreCase)
            || trimmed.StartsWith("(localdb)", StringComparison.OrdinalIgnoreCase))
        {
            return trimmed;
        }

        // A comma marks an explicit port. For example, "db.example.net,1444" becomes
        // "tcp:db.example.net,1444", not a second port.
        if (!trimmed.Contains(','))
        {
            return $"tcp:{trimmed},1433";
        }

        return $"tcp:{trimmed}";
    }

    private static string NormalizeDomain(string domain)
    {
        var value = domain.Trim();
        if (Uri.TryCreate(value, UriKind.Absolute, out var uri))
        {
            value = uri.Host;
        }

        return value.Trim().TrimEnd('/').ToLowerInvariant();
    }

    private static string SanitizeDatabaseToken(string domain)
    {
        // char.IsLetterOrDigit also accepts non-ASCII letters and digits. Dots, hyphens and other
        // punctuation are dropped.
        var token = new string(domain.Where(char.IsLetterOrDigit).ToArray());
        return string.IsNullOrEmpty(token) ? "Trial" : token;
    }

}
