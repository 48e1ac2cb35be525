/*
 * Holds the request's tenant in the scoped TenantContext and finds tenants' PostgreSQL connection
 * strings. The middleware calls Use with the tenant record, which sets both the id and the
 * decrypted connection string. SetTenantId sets only the id, so the string is loaded from the
 * master catalog's Tenants table on the next parameterless GetTenantConnectionStringAsync call.
 * Stored strings are encrypted: ConnectionStringOf decrypts one and passes it through the
 * TenantConnectionStrings that Program builds from the master connection string.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Tenancy;

/// <summary>
/// The request's tenant, and the PostgreSQL connection string of any tenant, read from its
/// encrypted record in the master catalog.
/// </summary>
public class TenantProvider : ITenantProvider
{
    private readonly TenantContext _context;
    private readonly MasterDbContext _master;
    private readonly IEncryptionService _encryption;
    private readonly TenantConnectionStrings _connectionStrings;

    public TenantProvider(TenantContext context, MasterDbContext master, IEncryptionService encryption,
        TenantConnectionStrings connectionStrings)
    {
        _context = context;
        _master = master;
        _encryption = encryption;
        _connectionStrings = connectionStrings;
    }

    public Guid GetCurrentTenantId() =>
        _context.TenantId ?? throw new InvalidOperationException(
            $"No tenant is selected for this request; send the {TenantResolutionMiddleware.TenantHeader} header.");

    public bool HasTenantContext() => _context.TenantId.HasValue;

    public void SetTenantId(Guid tenantId)
    {
        // The same id keeps the cached string. A new id clears it, so the previous tenant's
        // database is not used for the new one.
        if (_context.TenantId == tenantId)
            return;
        _context.TenantId = tenantId;
        _context.ConnectionString = null;
    }

    public async Task<string?> GetTenantConnectionStringAsync()
    {
        if (_context.TenantId is not { } tenantId)
            return null;
        // The ??= operator caches a string that was found for the rest of the request. A null
        // result, for an unknown tenant, is not cached, so each later call queries again.
        return _context.ConnectionString ??= await GetTenantConnectionStringAsync(tenantId);
    }

    public async Task<string?> GetTenantConnectionStringAsync(Guid tenantId)
    {
        var tenant = await _master.Tenants.AsNoTracking().FirstOrDefaultAsync(t => t.Id == tenantId);
        return tenant is null ? null : ConnectionStringOf(tenant);
    }

    /// <summary>Makes the tenant the request's tenant.</summary>
    public void Use(Tenant tenant)
    {
        _context.TenantId = tenant.Id;
        _context.ConnectionString = ConnectionStringOf(tenant);
    }

    public string ConnectionStringOf(Tenant tenant) =>
        _connectionStrings.ToNpgsql(_encryption.Decrypt(tenant.ConnectionString));

    /// <summary>A context on one tenant's database, apart from the request's own.</summary>
    public static TenantDbContext CreateContext(string connectionString) =>
        new(new DbContextOptionsBuilder<TenantDbContext>().UseNpgsql(connectionString).Options);
}
