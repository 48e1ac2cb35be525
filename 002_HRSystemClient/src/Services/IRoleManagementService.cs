/*
 * Update reuses CreateRoleDto together with the role id. Permissions are assigned as a list of
 * Guids but read back for a role as a list of strings.
 */
using System.Net.Http.Json;
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

/// <summary>
/// CRUD operations for <c>Role</c> rows + role-permission assignments.
/// </summary>
public interface IRoleManagementService
{
    Task<List<RoleDto>?> GetAllRolesAsync();
    Task<RoleDto?> GetRoleByIdAsync(Guid id);
    Task<RoleDto?> CreateRoleAsync(CreateRoleDto dto);
    Task<RoleDto?> UpdateRoleAsync(Guid id, CreateRoleDto dto);
    Task<bool> DeleteRoleAsync(Guid id);
    Task<RoleDto?> AssignPermissionsAsync(Guid roleId, List<Guid> permissionIds);
    Task<List<PermissionGroupDto>?> GetAllPermissionsGroupedAsync();
    Task<List<string>?> GetPermissionsByRoleIdAsync(Guid roleId);
}
