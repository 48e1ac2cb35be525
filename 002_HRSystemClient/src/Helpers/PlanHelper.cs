using HRSystem.Application.DTOs;

namespace HRSystem.Client.Helpers;

/// <summary>
/// Helper class for plan feature checks in UI.
/// </summary>
public static class PlanHelper
{
    /// <summary>
    /// Checks if a module is allowed by the current plan.
    /// If plan has no restrictions (null or empty list), all modules are allowed.
    /// </summary>
    public static bool IsModuleAllowed(PlanFeaturesDto? planFeatures, string module)
    {
        // A null plan, null list or empty list all mean unrestricted.
        if (planFeatures?.AllowedModules == null || planFeatures.AllowedModules.Count == 0)
        {
            return true; // No restrictions = all modules allowed
        }
        // Module names are matched case-insensitively.
        return planFeatures.AllowedModules.Contains(module, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Gets the module name from a permission key (e.g., "Employees.View" -> "Employees").
    /// </summary>
    public static string? GetModuleFromPermission(string permissionKey)
    {
        if (string.IsNullOrWhiteSpace(permissionKey)) return null;
        var dotIndex = permissionKey.IndexOf('.');
        // No dot, or a dot at index 0, returns the whole key, e.g. "Reports" gives "Reports" and
        // ".View" gives ".View".
        return dotIndex > 0 ? permissionKey.Substring(0, dotIndex) : permissionKey;
    }

    /// <summary>
    /// Checks if the plan allows editing roles/permissions.
    /// </summary>
    public static bool CanEditRoles(PlanFeaturesDto? planFeatures)
    {
        // A null plan or a false or null flag denies role editing, the opposite default to
        // IsModuleAllowed.
        return planFeatures?.HasAdvancedPermissions == true;
    }
}
