/*
 * Holds password rules, lockout limits, and session and access switches. Defaults: at least 8
 * characters with uppercase, lowercase and digits required; 5 login attempts; a 15-minute lockout;
 * and audit logging on.
 */
using HRSystem.Domain.Common;

namespace HRSystem.Domain.Entities;

public class SecuritySettings : BaseEntity
{
    public int MinimumCharLength { get; set; } = 8;
    public bool RequireUppercase { get; set; } = true;
    public bool RequireLowercase { get; set; } = true;
    public bool RequireNumbers { get; set; } = true;
    public bool RequireSpecialChars { get; set; }
    /// <summary>
    /// With no initializer this starts at zero.
    /// </summary>
    public int PasswordExpiryDays { get; set; }
    public int MaxLoginAttempts { get; set; } = 5;
    public int LockoutDurationMinutes { get; set; } = 15;
    public bool EnforceTwoFactor { get; set; }
    public bool StrictDeviceEnrollment { get; set; }
    public bool AutoLogout { get; set; }
    public bool AuditLogging { get; set; } = true;
    /// <summary>
    /// The whitelist is held as one string; nothing here parses it.
    /// </summary>
    public string? IPWhitelist { get; set; }
}
