using HRSystem.Application.DTOs;

namespace HRSystem.Client.Helpers;

/// <summary>
/// Helper class for UI permission checks.
/// </summary>
public static class PermissionHelper
{
    /// <summary>
    /// Checks if user has specific permission.
    /// Returns true for System Administrator always.
    /// </summary>
    public static bool HasPermission(UserDto? user, string permissionKey)
    {
        if (user == null) return false;
        // Administrators pass every check whatever their Permissions hold.
        if (user.Roles.Contains("System Administrator")) return true;
        return user.Permissions.Contains(permissionKey);
    }

    /// <summary>
    /// Checks if user has specific permission (module and action).
    /// </summary>
    public static bool HasPermission(UserDto? user, string module, string action)
        => HasPermission(user, $"{module}.{action}");

    /// <summary>
    /// Checks if user has ANY permission in a module.
    /// Used to determine if module should be visible in sidebar.
    /// </summary>
    public static bool HasModuleAccess(UserDto? user, string module)
    {
        if (user == null) return false;
        if (user.Roles.Contains("System Administrator")) return true;
        // The prefix includes the dot so that "Leave" does not match "Leaves.View".
        return user.Permissions.Any(p => p.StartsWith($"{module}."));
    }

    /// <summary>
    /// Checks if user is System Administrator.
    /// </summary>
    public static bool IsSystemAdmin(UserDto? user)
        => user?.Roles.Contains("System Administrator") == true;
}
