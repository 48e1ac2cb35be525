using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs;

/// <summary>
/// DTO للرخصة المستقلة.
/// </summary>
public record StandaloneLicenseDto(
    Guid Id,
    string CustomerName,
    SubscriptionPlan Plan,
    string PlanName,
    int? MaxEmployees,
    DateTime? ExpireDate,
    DateTime IssuedAt,
    string IssuedBy,
    bool IsRevoked,
    DateTime? RevokedAt,
    string? Notes,
    string LicenseKey,
    Guid? InstallationId,
    Guid? SupersedesLicenseId,
    StandaloneLicenseStatus Status,
    int SchemaVersion,
    string KeyId
);
