/*
 * Resolves a user's permissions and role names through the user's role links, and lists the
 * permission catalog. Only reads, and uses the context directly instead of the generic repository
 * base.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Permission keys and role names reached through a user's roles, and the permission catalog.
/// </summary>
public class PermissionRepository : IPermissionRepository
{
    private readonly TenantDbContext _context;

    public PermissionRepository(TenantDbContext context) => _context = context;

    /// <summary>
    /// A user's permissions are the union over all the user's roles; Distinct keeps a key granted
    /// by two roles only once.
    /// </summary>
    public Task<List<string>> GetUserPermissionsAsync(Guid userId) =>
        _context.Set<UserRole>()
            .Where(ur => ur.UserId == userId)
            .SelectMany(ur => ur.Role!.RolePermissions)
            .Select(rp => rp.Permission!.PermissionKey)
            .Distinct()
            .ToListAsync();

    public Task<List<string>> GetUserRolesAsync(Guid userId) =>
        _context.Set<UserRole>()
            .Where(ur => ur.UserId == userId)
            .Select(ur => ur.Role!.Name)
            .Distinct()
            .ToListAsync();

    /// <summary>
    /// The catalog is untracked and ordered by module, then action.
    /// </summary>
    public Task<List<Permission>> GetAllPermissionsAsync() =>
        _context.Set<Permission>().AsNoTracking().OrderBy(p => p.Module).ThenBy(p => p.Action).ToListAsync();

    public Task<List<string>> GetPermissionsByRoleIdAsync(Guid roleId) =>
        _context.Set<RolePermission>()
            .Where(rp => rp.RoleId == roleId)
            .Select(rp => rp.Permission!.PermissionKey)
            .Distinct()
            .ToListAsync();
}
