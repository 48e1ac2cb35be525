/*
 * Creates its own service scope so that scoped services such as MasterDbContext can be resolved
 * from the root provider. A failed master migration throws, which stops whoever awaits RunAsync.
 * Missing settings only log a warning and return. When a user is added, its e-mail is trimmed and
 * its password is stored only as a hash from IPasswordHasher.
 */
using HRSystem.Application.Common;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace HRSystem.Infrastructure.Services;

/// <summary>
/// At start: the master catalog's schema, then the super admin of SuperAdmin:Email and
/// SuperAdmin:Password unless Deployment:SkipSuperAdminSeed is set. An existing super admin with
/// that e-mail is left as it is.
/// </summary>
public static class SuperAdminSeed
{
    public static async Task RunAsync(IServiceProvider services)
    {
        using var scope = services.CreateScope();
        var provider = scope.ServiceProvider;
        var logger = provider.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(SuperAdminSeed));

        var migrated = await provider.GetRequiredService<IMasterDatabaseMigrator>().ApplyPendingAsync();
        if (!migrated.IsSuccess)
            throw new InvalidOperationException($"Master database could not be prepared: {migrated.Error}");

        // The skip flag is read after the migration, so the schema is prepared even when no super
        // admin is seeded.
        if (provider.GetRequiredService<IOptions<DeploymentOptions>>().Value.SkipSuperAdminSeed)
            return;

        var configuration = provider.GetRequiredService<IConfiguration>();
        var email = configuration["SuperAdmin:Email"];
        var password = configuration["SuperAdmin:Password"];
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
        {
            logger.LogWarning("No super admin seeded: SuperAdmin:Email and SuperAdmin:Password are not set");
            return;
        }

        var master = provider.GetRequiredService<MasterDbContext>();
        // Only super admins count in this check. An ordinary user with the same e-mail does not
        // stop the seed.
        if (await master.TenantUsers.AnyAsync(u => u.IsSuperAdmin && u.Email == email))
            return;

        master.TenantUsers.Add(new TenantUser
        {
            Email = email.Trim(),
            FirstName = "Super",
            LastName = "Admin",
            PasswordHash = provider.GetRequiredService<IPasswordHasher>().HashPassword(password),
            IsSuperAdmin = true,
            IsActive = true
        });
        await master.SaveChangesAsync();
        logger.LogInformation("Super admin {Email} seeded", email);
    }
}
