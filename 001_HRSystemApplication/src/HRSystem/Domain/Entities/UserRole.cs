/*
 * Joins one user to one role, each by id with a navigation property.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class UserRole : BaseEntity
{
    public Guid UserId { get; set; }
    public User? User { get; set; }
    public Guid RoleId { get; set; }
    public Role? Role { get; set; }
}
