/*
 * A permission named by PermissionKey and grouped by module and action. It is granted to roles
 * through RolePermission rows.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class Permission : BaseEntity
{
    public string PermissionKey { get; set; } = string.Empty;
    public string Module { get; set; } = string.Empty;
    public string Action { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
}
