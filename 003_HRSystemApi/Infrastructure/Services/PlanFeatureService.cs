/*
 * Answers plan questions for a tenant by reading its Tenant row from the master catalog through an
 * in-memory cache and passing the plan to the static PlanFeatures rules. Every method that takes a
 * tenant id goes through GetTenantAsync, so they share one cached row per tenant. An unknown
 * tenant throws InvalidOperationException.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;

namespace HRSystem.Infrastructure.Services;

/// <summary>
/// A tenant's plan and limits from the master catalog, cached for five minutes; the rules
/// themselves are <see cref="PlanFeatures"/>.
/// </summary>
public class PlanFeatureService : IPlanFeatureService
{
    private static readonly TimeSpan CacheFor = TimeSpan.FromMinutes(5);

    private readonly MasterDbContext _master;
    private readonly ITenantProvider _tenantProvider;
    private readonly IMemoryCache _cache;

    public PlanFeatureService(MasterDbContext master, ITenantProvider tenantProvider, IMemoryCache cache)
    {
        _master = master;
        _tenantProvider = tenantProvider;
        _cache = cache;
    }

    public async Task<SubscriptionPlan> GetTenantPlanAsync(Guid tenantId) => (await GetTenantAsync(tenantId)).Plan;

    public Task<SubscriptionPlan> GetCurrentTenantPlanAsync() => GetTenantPlanAsync(_tenantProvider.GetCurrentTenantId());

    /// <summary>
    /// Gives the plan's defaults only; MaxEmployees here ignores any limit set for a tenant.
    /// </summary>
    public PlanFeaturesDto GetPlanFeatures(SubscriptionPlan plan) => new(
        PlanFeatures.GetPlanDisplayName(plan),
        PlanFeatures.GetAllowedModules(plan).ToList(),
        PlanFeatures.HasAdvancedPermissions(plan),
        PlanFeatures.HasMultiBranch(plan),
        PlanFeatures.HasApiIntegrations(plan),
        PlanFeatures.DocumentsLimited(plan),
        PlanFeatures.GetMaxEmployees(plan));

    public async Task<PlanFeaturesDto> GetTenantPlanFeaturesAsync(Guid tenantId)
    {
        var tenant = await GetTenantAsync(tenantId);
        // Replaces the plan's default cap with the one resolved from the plan and the tenant's own
        // MaxEmployees.
        return GetPlanFeatures(tenant.Plan) with { MaxEmployees = MaxEmployeesOf(tenant) };
    }

    public async Task<int?> GetTenantMaxEmployeesAsync(Guid tenantId) => MaxEmployeesOf(await GetTenantAsync(tenantId));

    /// <summary>
    /// A change to a tenant's plan or limit reaches these methods only after this removal or once
    /// the five-minute entry expires.
    /// </summary>
    public void InvalidateTenantCache(Guid tenantId) => _cache.Remove(CacheKey(tenantId));

    public async Task<bool> IsModuleAllowedAsync(Guid tenantId, string module) =>
        PlanFeatures.IsModuleAllowed(await GetTenantPlanAsync(tenantId), module);

    public async Task<bool> CanMutateRolesAsync(Guid tenantId) =>
        PlanFeatures.CanMutateRoles(await GetTenantPlanAsync(tenantId));

    private static int? MaxEmployeesOf(Tenant tenant) =>
        PlanFeatures.ResolveMaxEmployeesForPlan(tenant.Plan, tenant.MaxEmployees);

    /// <summary>
    /// A lookup that finds no tenant is cached as null too, so that tenant keeps throwing until the
    /// entry expires or is invalidated.
    /// </summary>
    private async Task<Tenant> GetTenantAsync(Guid tenantId) =>
        await _cache.GetOrCreateAsync(CacheKey(tenantId), async entry =>
        {
            // The expiry is absolute, so frequent reads do not keep an old row alive; AsNoTracking
            // keeps the cached entity out of the context's change tracker.
            entry.AbsoluteExpirationRelativeToNow = CacheFor;
            return await _master.Tenants.AsNoTracking().FirstOrDefaultAsync(t => t.Id == tenantId);
        }) ?? throw new InvalidOperationException($"Tenant with ID '{tenantId}' not found");

    private static string CacheKey(Guid tenantId) => $"TenantPlan_{tenantId}";
}
