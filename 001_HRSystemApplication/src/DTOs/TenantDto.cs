using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs;

/// <summary>
/// DTO para tenant
/// </summary>
public record TenantDto(
    Guid Id,
    string Name,
    string Domain,
    SubscriptionPlan Plan,
    string PlanName,
    bool IsActive,
    DateTime CreatedAt,
    DateTime? ExpireDate,
    bool IsExpired,
    int UserCount,
    int? MaxEmployees,
    int EmployeeCount
);

/// <summary>
/// DTO para validação de tenant
/// </summary>
public record TenantValidationDto(
    bool Exists,
    bool IsActive,
    bool IsExpired,
    string? TenantName,
    string? ErrorMessage
);

/// <summary>
/// DTO público de tenant (para exibição em login)
/// </summary>
public record TenantPublicDto(
    Guid Id,
    string Name,
    string Domain,
    string PlanName,
    bool IsActive
);
