/*
 * Works on each tenant database through a TenantDbContext built from a TenantProvider connection
 * string and disposed after use. Schema comes from EnsureCreated rather than migrations, which
 * only creates a database that is missing. Calls that take an id go through WithTenantAsync, which
 * turns an unknown tenant or the listed exception types into failed Results. The calls that take a
 * Tenant let exceptions through. Seeding can be rerun: it adds only missing permissions, role
 * links, settings and admin links.
 */
using System.Security.Cryptography;
using System.Text;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Application.Services;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using HRSystem.Infrastructure.Tenancy;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Npgsql;

namespace HRSystem.Infrastructure.Services;

/// <summary>
/// Creates each tenant's PostgreSQL database with the schema of the model, and seeds it: the
/// permission catalog (every module × View/Create/Update/Delete), the "System Administrator" role
/// with every permission, the "Employee" role with the calendar's, default security and
/// notification settings and, when given, an administrator account.
/// </summary>
public class TenantProvisioningService : ITenantProvisioningService
{
    public const string AdministratorRole = "System Administrator";
    public const string EmployeeRole = "Employee";
    /// <summary>
    /// Each module is paired with these four actions. For example, module "Holidays" gives
    /// "Holidays.View", "Holidays.Create", "Holidays.Update" and "Holidays.Delete".
    /// </summary>
    private static readonly string[] Actions = { "View", "Create", "Update", "Delete" };
    // Employees reach their own leave, attendance, payroll and profile through the self-service
    // routes, which need no permission; these let them see the company-wide calendar.
    private static readonly string[] EmployeePermissions = { "Dashboard.View", "Holidays.View", "Events.View" };

    private readonly TenantProvider _tenantProvider;
    private readonly MasterDbContext _master;
    private readonly IPasswordHasher _passwordHasher;
    private readonly ILogger<TenantProvisioningService> _logger;

    public TenantProvisioningService(TenantProvider tenantProvider, MasterDbContext master,
        IPasswordHasher passwordHasher, ILogger<TenantProvisioningService> logger)
    {
        _tenantProvider = tenantProvider;
        _master = master;
        _passwordHasher = passwordHasher;
        _logger = logger;
    }

    /// <summary>
    /// The Enterprise plan's module set serves as the full module list. It is sorted so that keys
    /// are seeded in a stable order.
    /// </summary>
    public static IEnumerable<string> AllModules =>
        PlanFeatures.GetAllowedModules(SubscriptionPlan.Enterprise).OrderBy(m => m);

    public async Task<bool> ProvisionTenantDatabaseAsync(Tenant tenant)
    {
        // EnsureCreated builds the database and tables from the model only when absent and leaves
        // an existing database as it is. The result is whether a connection then succeeds.
        await using var context = TenantProvider.CreateContext(_tenantProvider.ConnectionStringOf(tenant));
        await context.Database.EnsureCreatedAsync();
        return await context.Database.CanConnectAsync();
    }

    public async Task<Result<bool>> ApplyMigrationsAsync(Guid tenantId) =>
        await WithTenantAsync(tenantId, async context =>
        {
            await context.Database.EnsureCreatedAsync();
            return Result<bool>.Success(true);
        });

    /// <summary>
    /// An unknown tenant yields a DTO with nulls and false. Otherwise two checks run independently:
    /// a raw Npgsql "SELECT 1" and an EF CanConnect. Each catches its own errors, so one failing
    /// does not skip the other.
    /// </summary>
    public async Task<TenantConnectionDiagnoseDto> DiagnoseTenantConnectionAsync(Guid tenantId)
    {
        var tenant = await _master.Tenants.AsNoTracking().FirstOrDefaultAsync(t => t.Id == tenantId);
        if (tenant is null)
            return new TenantConnectionDiagnoseDto(tenantId, null, null, null, null, false);

        var connectionString = _tenantProvider.ConnectionStringOf(tenant);
        var builder = new NpgsqlConnectionStringBuilder(connectionString);
        string? selectError = null, connectError = null;
        // canConnect stays null when the EF check throws, which keeps "threw" apart from a plain
        // false.
        bool? canConnect = null;
        try
        {
            await using var connection = new NpgsqlConnection(connectionString);
            await connection.OpenAsync();
            await using var command = new NpgsqlCommand("SELECT 1", connection);
            await command.ExecuteScalarAsync();
        }
        catch (Exception ex) when (ex is NpgsqlException or InvalidOperationException)
        {
            selectError = ex.Message;
        }
        try
        {
            await using var context = TenantProvider.CreateContext(connectionString);
            canConnect = await context.Database.CanConnectAsync();
        }
        catch (Exception ex) when (ex is NpgsqlException or InvalidOperationException)
        {
            connectError = ex.Message;
        }

        // Only host, port and database name go into the report. The one path result fills both
        // path slots of the returned DTO.
        var path = new ConnectionPathDiagnoseDto("Tenant", $"{builder.Host}:{builder.Port}", builder.Database ?? "",
            selectError is null, selectError, canConnect, connectError);
        return new TenantConnectionDiagnoseDto(tenant.Id, tenant.Name, builder.Host, path, path, true);
    }

    /// <summary>
    /// Without admin credentials, only the catalog, roles and settings are seeded.
    /// </summary>
    public Task<Result<bool>> SeedTenantDataAsync(Guid tenantId) =>
        WithTenantAsync(tenantId, async context =>
        {
            await SeedAsync(context, null, null);
            return Result<bool>.Success(true);
        });

    public Task<Result<bool>> SeedTenantDataAsync(Guid tenantId, string adminEmail, string adminPassword) =>
        WithTenantAsync(tenantId, async context =>
        {
            await SeedAsync(context, adminEmail, adminPassword);
            return Result<bool>.Success(true);
        });

    public async Task<bool> DeprovisionTenantDatabaseAsync(Tenant tenant)
    {
        await using var context = TenantProvider.CreateContext(_tenantProvider.ConnectionStringOf(tenant));
        // This drops the whole database. EnsureDeletedAsync returns true only if a database
        // existed and was deleted.
        return await context.Database.EnsureDeletedAsync();
    }

    public Task<Result<bool>> ResetTenantDatabaseAsync(Guid tenantId, string? adminEmail = null, string? adminPassword = null) =>
        WithTenantAsync(tenantId, async context =>
        {
            // All tenant data is lost before reseeding. With no admin credentials, the new
            // database has no users.
            await context.Database.EnsureDeletedAsync();
            await context.Database.EnsureCreatedAsync();
            await SeedAsync(context, adminEmail, adminPassword);
            return Result<bool>.Success(true);
        });

    public async Task StripRolePermissionsForPlanAsync(Guid tenantId, SubscriptionPlan plan)
    {
        var strip = PlanFeatures.GetModulesToStrip(plan);
        await WithTenantAsync(tenantId, async context =>
        {
            // All links are loaded with their permissions and filtered by module in memory. Only
            // role-permission links are removed; the permissions and roles themselves stay.
            var rows = await context.Set<RolePermission>().Include(rp => rp.Permission).ToListAsync();
            context.RemoveRange(rows.Where(rp => rp.Permission is not null && strip.Contains(rp.Permission.Module)));
            await context.SaveChangesAsync();
            return Result<bool>.Success(true);
        });
    }

    /// <summary>
    /// A missing connection string gives a not-found failure. Caught exceptions are logged and
    /// reduced to the innermost message, so a DbUpdateException wrapping a PostgresException
    /// reports the PostgreSQL text. Other exception types propagate.
    /// </summary>
    private async Task<Result<bool>> WithTenantAsync(Guid tenantId, Func<TenantDbContext, Task<Result<bool>>> work)
    {
        var connectionString = await _tenantProvider.GetTenantConnectionStringAsync(tenantId);
        if (connectionString is null)
            return Result<bool>.Failure($"Tenant with ID '{tenantId}' not found");
        try
        {
            await using var context = TenantProvider.CreateContext(connectionString);
            return await work(context);
        }
        catch (Exception ex) when (ex is NpgsqlException or DbUpdateException or InvalidOperationException)
        {
            _logger.LogError(ex, "Tenant database work failed for {TenantId}", tenantId);
            return Result<bool>.Failure(ex.GetBaseException().Message);
        }
    }

    private async Task SeedAsync(TenantDbContext context, string? adminEmail, string? adminPassword)
    {
        // Existing permissions are loaded once, and new ones are appended to the same list so the
        // role step sees both.
        var permissions = await context.Set<Permission>().ToListAsync();
        foreach (var module in AllModules)
        foreach (var action in Actions)
        {
            var key = $"{module}.{action}";
            // Matching by key means a rerun adds only the keys of modules added since the last
            // seed.
            if (permissions.Any(p => p.PermissionKey == key))
                continue;
            // The same key gets the same id in every tenant, so the permission list that
            // PermissionService caches for all callers holds ids each tenant knows.
            var permission = new Permission
            {
                Id = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(key))),
                PermissionKey = key, Module = module, Action = action, Description = $"{action} {module}"
            };
            context.Add(permission);
            permissions.Add(permission);
        }

        // The administrator gets every permission in the list. The employee role gets only those
        // of the three calendar keys that exist in it.
        var administrator = await EnsureRoleAsync(context, AdministratorRole, "Full access to every module", permissions);
        await EnsureRoleAsync(context, EmployeeRole, "Self-service access",
            permissions.Where(p => EmployeePermissions.Contains(p.PermissionKey)).ToList());

        // Settings are added only when the table is empty, so reseeding neither duplicates nor
        // overwrites edited settings.
        if (!await context.Set<SecuritySettings>().AnyAsync())
            context.Add(new SecuritySettings());
        if (!await context.Set<NotificationSettings>().AnyAsync())
            context.Add(new NotificationSettings
            {
                EmailEnabled = true, InAppEnabled = true, ReminderFrequency = "Daily",
                EventTriggers = NotificationSettingsService.DefaultEventTriggers()
            });

        if (!string.IsNullOrWhiteSpace(adminEmail) && !string.IsNullOrWhiteSpace(adminPassword))
        {
            // An existing user with this exact e-mail gets a new password hash and is reactivated,
            // undeleted and unlocked. That way a reset or reseed restores admin access.
            var user = await context.Set<User>().Include(u => u.UserRoles).FirstOrDefaultAsync(u => u.Email == adminEmail);
            if (user is null)
            {
                user = new User { Email = adminEmail, IsActive = true };
                context.Add(user);
            }
            user.PasswordHash = _passwordHasher.HashPassword(adminPassword);
            user.IsActive = true;
            user.IsDeleted = false;
            user.LockoutEnd = null;
            if (user.UserRoles.All(ur => ur.RoleId != administrator.Id))
                context.Add(new UserRole { UserId = user.Id, RoleId = administrator.Id });
        }

        // One SaveChanges commits the permissions, roles, links, settings and user together.
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// The role is found by name, and the description is used only when it is created. Missing
    /// links are added and existing ones are never removed.
    /// </summary>
    private static async Task<Role> EnsureRoleAsync(TenantDbContext context, string name, string description, List<Permission> permissions)
    {
        var role = await context.Set<Role>().Include(r => r.RolePermissions).FirstOrDefaultAsync(r => r.Name == name);
        if (role is null)
        {
            role = new Role { Name = name, Description = description, IsSystemRole = true };
            context.Add(role);
        }
        foreach (var permission in permissions.Where(p => role.RolePermissions.All(rp => rp.PermissionId != p.Id)))
            context.Add(new RolePermission { RoleId = role.Id, PermissionId = permission.Id });
        return role;
    }
}
