/*
 * Role persistence contract covering reads that load roles with their permissions or users, name
 * uniqueness checks, CRUD, and permission lookup by id list.
 */
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

public interface IRoleRepository
{
    Task<List<Role>> GetAllWithPermissionsAsync();
    Task<Role?> GetByIdWithPermissionsAsync(Guid id);
    Task<Role?> GetByIdWithUsersAsync(Guid id);
    Task<bool> NameExistsAsync(string name, Guid? excludeId = null);
    Task<Role> AddAsync(Role role);
    Task UpdateAsync(Role role);
    Task DeleteAsync(Role role);
    Task<List<Permission>> GetPermissionsByIdsAsync(List<Guid> permissionIds);
    /// <summary>
    /// Takes the full new set of role-permission links for one role, not additions to the existing
    /// set.
    /// </summary>
    Task ReplacePermissionsAsync(Guid roleId, List<RolePermission> newPermissions);
}
