/*
 * Immutable records carry the security policy, an update payload for it, and the first tenant
 * administrator's credentials.
 */
namespace HRSystem.Application.DTOs;
/// <summary>
/// UpdatedAt is nullable while CreatedAt is not, and IPWhitelist is held as a single string.
/// </summary>
public record SecuritySettingsDto(
    Guid Id,
    int MinimumCharLength,
    int PasswordExpiryDays,
    bool RequireUppercase,
    bool RequireLowercase,
    bool RequireNumbers,
    bool RequireSpecialChars,
    bool EnforceTwoFactor,
    int MaxLoginAttempts,
    int LockoutDurationMinutes,
    bool AutoLogout,
    string IPWhitelist,
    bool StrictDeviceEnrollment,
    bool AuditLogging,
    DateTime CreatedAt,
    DateTime? UpdatedAt);
/// <summary>
/// Repeats the policy fields in the same order but omits Id, CreatedAt and UpdatedAt, so callers
/// cannot set them here.
/// </summary>
public record UpdateSecuritySettingsDto(
    int MinimumCharLength,
    int PasswordExpiryDays,
    bool RequireUppercase,
    bool RequireLowercase,
    bool RequireNumbers,
    bool RequireSpecialChars,
    bool EnforceTwoFactor,
    int MaxLoginAttempts,
    int LockoutDurationMinutes,
    bool AutoLogout,
    string IPWhitelist,
    bool StrictDeviceEnrollment,
    bool AuditLogging);
/// <summary>
/// Holds only an email and a password, both as strings.
/// </summary>
public record SeedTenantAdminDto(
    string AdminEmail, 
    string AdminPassword);
