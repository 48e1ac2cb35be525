/*
 * Reads and writes tenants and super-admin users in the master catalog context. Tenant reads load
 * the tenant's users. Writes save at once. Super-admin lookups query the tenant users directly and
 * are not tied to one tenant.
 */
using HRSystem.Domain.Entities;
using HRSystem.Domain.Interfaces;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Tenants in the master catalog, always with their users.
/// </summary>
public class TenantRepository : ITenantRepository, ITenantUserRepository
{
    private readonly MasterDbContext _context;

    public TenantRepository(MasterDbContext context) => _context = context;

    /// <summary>
    /// Tracked, so tenants that are read can be updated and saved.
    /// </summary>
    private IQueryable<Tenant> Tenants => _context.Tenants.Include(t => t.TenantUsers);

    public Task<Tenant?> GetByIdAsync(Guid id) => Tenants.FirstOrDefaultAsync(t => t.Id == id);

    public Task<Tenant?> GetByDomainAsync(string domain) => Tenants.FirstOrDefaultAsync(t => t.Domain == domain);

    public Task<List<Tenant>> GetAllAsync() => Tenants.OrderBy(t => t.Name).ToListAsync();

    /// <summary>
    /// Uses no include, because only existence is checked.
    /// </summary>
    public Task<bool> DomainExistsAsync(string domain) => _context.Tenants.AnyAsync(t => t.Domain == domain);

    public async Task<Tenant> AddAsync(Tenant tenant)
    {
        _context.Tenants.Add(tenant);
        await _context.SaveChangesAsync();
        return tenant;
    }

    /// <summary>
    /// A detached tenant is attached as modified; a tracked one is just saved.
    /// </summary>
    public async Task UpdateAsync(Tenant tenant)
    {
        if (_context.Entry(tenant).State == EntityState.Detached)
            _context.Tenants.Update(tenant);
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Only users flagged as super admin match, whichever tenant they belong to.
    /// </summary>
    public Task<TenantUser?> GetSuperAdminByEmailAsync(string email) =>
        _context.TenantUsers.FirstOrDefaultAsync(u => u.IsSuperAdmin && u.Email == email);

    public Task<TenantUser?> GetSuperAdminByIdAsync(Guid id) =>
        _context.TenantUsers.FirstOrDefaultAsync(u => u.IsSuperAdmin && u.Id == id);
}
