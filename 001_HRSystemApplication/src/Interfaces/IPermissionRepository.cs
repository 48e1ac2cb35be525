using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Retrieves a user's assigned permissions from the database.
/// </summary>
public interface IPermissionRepository
{
    /// <summary>
    /// Load the global list of permissions assigned to the user's roles.
    /// </summary>
    Task<List<string>> GetUserPermissionsAsync(Guid userId);

    /// <summary>
    /// Load the role names assigned to the user.
    /// </summary>
    Task<List<string>> GetUserRolesAsync(Guid userId);

    /// <summary>
    /// Load the catalog of global permissions from the database.
    /// </summary>
    Task<List<Permission>> GetAllPermissionsAsync();

    /// <summary>
    /// Load permissions assigned to a specific role.
    /// </summary>
    Task<List<string>> GetPermissionsByRoleIdAsync(Guid roleId);
}
