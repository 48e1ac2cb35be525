/*
 * Manages roles and their links to permissions and users in the tenant database. Reads load either
 * the permission links or the user links. Writes save at once. ReplacePermissionsAsync swaps a
 * role's whole permission set in one SaveChanges.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Roles with their permission links or their user links.
/// </summary>
public class RoleRepository : IRoleRepository
{
    private readonly TenantDbContext _context;

    public RoleRepository(TenantDbContext context) => _context = context;

    /// <summary>
    /// Tracked, so roles loaded with permissions can be changed and saved.
    /// </summary>
    private IQueryable<Role> WithPermissions =>
        _context.Set<Role>().Include(r => r.RolePermissions).ThenInclude(rp => rp.Permission);

    public Task<List<Role>> GetAllWithPermissionsAsync() => WithPermissions.OrderBy(r => r.Name).ToListAsync();

    public Task<Role?> GetByIdWithPermissionsAsync(Guid id) => WithPermissions.FirstOrDefaultAsync(r => r.Id == id);

    /// <summary>
    /// Loads the user links instead of permissions, for checks on who holds the role.
    /// </summary>
    public Task<Role?> GetByIdWithUsersAsync(Guid id) =>
        _context.Set<Role>().Include(r => r.UserRoles).ThenInclude(ur => ur.User).FirstOrDefaultAsync(r => r.Id == id);

    public Task<bool> NameExistsAsync(string name, Guid? excludeId = null)
    {
        // Only the given name is trimmed; stored names are compared exactly as they are. excludeId
        // lets a rename skip the role itself.
        var trimmed = name.Trim();
        return _context.Set<Role>().AnyAsync(r => r.Name == trimmed && (excludeId == null || r.Id != excludeId.Value));
    }

    public async Task<Role> AddAsync(Role role)
    {
        _context.Set<Role>().Add(role);
        await _context.SaveChangesAsync();
        return role;
    }

    public async Task UpdateAsync(Role role)
    {
        if (_context.Entry(role).State == EntityState.Detached)
            _context.Set<Role>().Update(role);
        await _context.SaveChangesAsync();
    }

    public async Task DeleteAsync(Role role)
    {
        _context.Set<Role>().Remove(role);
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Ids with no matching permission are left out, so the result can be shorter than the list.
    /// </summary>
    public Task<List<Permission>> GetPermissionsByIdsAsync(List<Guid> permissionIds) =>
        _context.Set<Permission>().Where(p => permissionIds.Contains(p.Id)).ToListAsync();

    /// <summary>
    /// Old links are removed and new ones added in one save. An empty list leaves the role with no
    /// permissions.
    /// </summary>
    public async Task ReplacePermissionsAsync(Guid roleId, List<RolePermission> newPermissions)
    {
        var current = await _context.Set<RolePermission>().Where(rp => rp.RoleId == roleId).ToListAsync();
        _context.Set<RolePermission>().RemoveRange(current);
        // Each link gets the role id, whatever the caller set.
        foreach (var link in newPermissions)
            link.RoleId = roleId;
        _context.Set<RolePermission>().AddRange(newPermissions);
        await _context.SaveChangesAsync();
    }
}
