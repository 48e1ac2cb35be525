/*
 * A named role, optionally marked as a system role, linked to permissions through RolePermission
 * and to users through UserRole.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class Role : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public bool IsSystemRole { get; set; }
    public ICollection<RolePermission> RolePermissions { get; set; } = new List<RolePermission>();
    public ICollection<UserRole> UserRoles { get; set; } = new List<UserRole>();
}
