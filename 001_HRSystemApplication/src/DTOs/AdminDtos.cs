namespace HRSystem.Application.DTOs;

/// <summary>
/// Admin login request
/// </summary>
public record AdminLoginDto(
    string Email,
    string Password
);

/// <summary>
/// Admin authentication response
/// </summary>
public record AdminAuthResponseDto(
    string AccessToken,
    string RefreshToken,
    DateTime ExpiresAt,
    AdminUserDto Admin
);

/// <summary>
/// Admin user information
/// </summary>
public record AdminUserDto(
    Guid Id,
    string Email,
    string FirstName,
    string LastName
);

/// <summary>
/// Platform statistics for admin dashboard
/// </summary>
public record AdminStatsDto(
    int TotalTenants,
    int ActiveTenants,
    int SuspendedTenants,
    int ExpiredTenants,
    List<PlanDistributionDto> PlanDistribution,
    List<RecentTenantDto> RecentTenants
);

/// <summary>
/// Plan distribution statistics
/// </summary>
public record PlanDistributionDto(
    string PlanName,
    int Count
);

/// <summary>
/// A recently created tenant on the admin dashboard
/// </summary>
public record RecentTenantDto(
    Guid Id,
    string Name,
    string Domain,
    string PlanName,
    DateTime CreatedAt
);
