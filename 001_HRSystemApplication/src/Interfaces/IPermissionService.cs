using HRSystem.Application.DTOs;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Loads and caches user permissions for authorization during requests.
/// </summary>
public interface IPermissionService
{
    /// <summary>
    /// Determine whether the user is allowed a module/action.
    /// </summary>
    Task<bool> CheckPermissionAsync(Guid userId, string module, string action);

    /// <summary>
    /// Return cached or freshly loaded permission whitelist for a user identifier.
    /// </summary>
    Task<List<string>> GetUserPermissionsAsync(Guid userId);

    /// <summary>
    /// Return cached or freshly loaded role names for a user identifier.
    /// </summary>
    Task<List<string>> GetUserRolesAsync(Guid userId);

    /// <summary>
    /// Full catalog grouped by module for builder UIs.
    /// </summary>
    Task<List<PermissionGroupDto>> GetAllPermissionsGroupedAsync();

    /// <summary>
    /// Get permissions assigned to a specific role.
    /// </summary>
    Task<List<string>> GetPermissionsByRoleIdAsync(Guid roleId);

    /// <summary>Drop cached permission slices for a user (e.g. after role changes).</summary>
    void InvalidateUserCache(Guid userId);
}
