/*
 * Input record for creating a leave policy, with optional limits left nullable and SortOrder
 * required.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.LeavePolicy;

public record CreateLeavePolicyDto(
    string Name,
    string? Description,
    LeaveCategory Category,
    EntitlementType EntitlementType,
    decimal AnnualEntitlement,
    decimal? MaxCarryOver,
    int? MinTenureMonths,
    int? AccrualFrequencyMonths,
    int SortOrder
);
