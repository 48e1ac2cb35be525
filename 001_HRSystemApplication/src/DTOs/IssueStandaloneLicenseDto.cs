using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs;

/// <summary>
/// DTO لإصدار رخصة مستقلة جديدة.
/// </summary>
public record IssueStandaloneLicenseDto(
    string CustomerName,
    SubscriptionPlan Plan,
    DateTime? ExpireDate,
    Guid InstallationId,
    int? MaxEmployees = null,
    string? Notes = null,
    Guid? SupersedesLicenseId = null
);
