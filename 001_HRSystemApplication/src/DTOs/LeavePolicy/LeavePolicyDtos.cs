/*
 * Defines two positional records that carry leave policy data, where the read shape holds the same
 * fields as the update shape plus CreatedAt.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.LeavePolicy;

public record LeavePolicyDto(
    Guid Id,
    string Name,
    string? Description,
    LeaveCategory Category,
    EntitlementType EntitlementType,
    decimal AnnualEntitlement,
    decimal? MaxCarryOver,
    int? MinTenureMonths,
    int? AccrualFrequencyMonths,
    bool IsActive,
    int SortOrder,
    DateTime CreatedAt
);

/// <summary>
/// Carries the policy Id and every field of LeavePolicyDto except CreatedAt, so an update message
/// has no creation timestamp.
/// </summary>
public record UpdateLeavePolicyDto(
    Guid Id,
    string Name,
    string? Description,
    LeaveCategory Category,
    EntitlementType EntitlementType,
    decimal AnnualEntitlement,
    decimal? MaxCarryOver,
    int? MinTenureMonths,
    int? AccrualFrequencyMonths,
    bool IsActive,
    int SortOrder
);
