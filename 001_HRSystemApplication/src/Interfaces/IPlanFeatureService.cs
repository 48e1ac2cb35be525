using HRSystem.Application.DTOs;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Provides cached access to the current tenant's subscription plan and its resolved feature whitelist.
/// </summary>
public interface IPlanFeatureService
{
    /// <summary>Return the subscription plan for a tenant (cached).</summary>
    Task<SubscriptionPlan> GetTenantPlanAsync(Guid tenantId);

    /// <summary>Return the JWT-resolved tenant's subscription plan (cached).</summary>
    Task<SubscriptionPlan> GetCurrentTenantPlanAsync();

    /// <summary>Hardcoded feature whitelist for a plan. Pure mapping — not cached.</summary>
    PlanFeaturesDto GetPlanFeatures(SubscriptionPlan plan);

    /// <summary>Resolved feature whitelist for a tenant (cached).</summary>
    Task<PlanFeaturesDto> GetTenantPlanFeaturesAsync(Guid tenantId);

    /// <summary>Return the plan-imposed employee ceiling for a tenant (cached). Null = unlimited.</summary>
    Task<int?> GetTenantMaxEmployeesAsync(Guid tenantId);

    /// <summary>Drop cached plan/feature/employee-cap entries for a tenant after its plan changes.</summary>
    void InvalidateTenantCache(Guid tenantId);

    /// <summary>Whether the tenant's plan whitelist allows the given module. Case-insensitive.</summary>
    Task<bool> IsModuleAllowedAsync(Guid tenantId, string module);

    /// <summary>Whether the tenant's plan allows creating / editing / deleting roles.</summary>
    Task<bool> CanMutateRolesAsync(Guid tenantId);
}
