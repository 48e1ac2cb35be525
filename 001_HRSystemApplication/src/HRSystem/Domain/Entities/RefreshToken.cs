/*
 * A refresh token string for one user, with expiry, revocation and client details.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class RefreshToken : BaseEntity
{
    public Guid UserId { get; set; }
    public User? User { get; set; }
    public string Token { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
    public DateTime? RevokedAt { get; set; }
    public string? IpAddress { get; set; }
    public string? UserAgent { get; set; }

    /// <summary>
    /// The token is valid only while unrevoked and before ExpiresAt in UTC. At the exact expiry
    /// instant it is already invalid.
    /// </summary>
    public bool IsValid => RevokedAt is null && ExpiresAt > DateTime.UtcNow;

    /// <summary>
    /// Each call stamps the current UTC time, replacing any earlier revocation time.
    /// </summary>
    public void Revoke() => RevokedAt = DateTime.UtcNow;
}
