/*
 * One reset code for a user, stored only as a hash, with its expiry, attempt count, used flag and
 * last send time.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class PasswordResetCode : BaseEntity
{
    public Guid UserId { get; set; }
    public string? Email { get; set; }
    public string CodeHash { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
    public int AttemptCount { get; set; }
    public bool IsUsed { get; set; }
    public DateTime? LastSentAt { get; set; }
}
