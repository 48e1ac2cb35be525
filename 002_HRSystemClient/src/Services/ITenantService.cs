using HRSystem.Client.Services;

namespace HRSystem.Client.Services;

/// <summary>
/// Service for tenant validation and management
/// </summary>
public interface ITenantService
{
    /// <summary>
    /// Validate if tenant domain exists and is active
    /// </summary>
    Task<TenantValidationDto> ValidateTenantAsync(string domain);

    /// <summary>
    /// Get tenant information by domain (public info only)
    /// </summary>
    Task<TenantPublicDto?> GetTenantInfoAsync(string domain);

    /// <summary>
    /// Set current tenant for all subsequent requests. Setting, reading and clearing the current
    /// tenant are all synchronous.
    /// </summary>
    void SetCurrentTenant(string tenantDomain);

    /// <summary>
    /// Get current tenant domain
    /// </summary>
    string? GetCurrentTenant();

    /// <summary>
    /// Clear current tenant (for super admin switching)
    /// </summary>
    void ClearCurrentTenant();
}

/// <summary>
/// Tenant validation result
/// </summary>
public record TenantValidationDto(
    bool Exists,
    bool IsActive,
    bool IsExpired,
    string? TenantName,
    string? ErrorMessage
);

/// <summary>
/// Public tenant information (safe to expose)
/// </summary>
public record TenantPublicDto(
    Guid Id,
    string Name,
    string Domain,
    string PlanName,
    bool IsActive
);
