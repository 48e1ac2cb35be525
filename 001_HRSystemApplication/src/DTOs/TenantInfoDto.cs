/*
 * Carries a tenant's identity with optional plan, subscription expiry and trial details.
 */
namespace HRSystem.Application.DTOs;

/// <summary>
/// Fields after Domain default to null or false when omitted.
/// </summary>
public record TenantInfoDto(
    Guid Id,
    string Name,
    string Domain,
    PlanFeaturesDto? PlanFeatures = null,
    DateTime? SubscriptionExpireDate = null,
    bool IsTrial = false,
    int? TrialDaysRemaining = null
);
