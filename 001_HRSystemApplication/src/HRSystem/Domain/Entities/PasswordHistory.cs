/*
 * Keeps one earlier password hash for a user, by user id.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class PasswordHistory : BaseEntity
{
    public Guid UserId { get; set; }
    public string PasswordHash { get; set; } = string.Empty;
}
