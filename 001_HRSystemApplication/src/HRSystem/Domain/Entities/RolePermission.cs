/*
 * Joins one role to one permission, each by id with a navigation property.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class RolePermission : BaseEntity
{
    public Guid RoleId { get; set; }
    public Role? Role { get; set; }
    public Guid PermissionId { get; set; }
    public Permission? Permission { get; set; }
}
