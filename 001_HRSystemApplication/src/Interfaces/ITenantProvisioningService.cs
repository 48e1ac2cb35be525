/*
 * Manages a tenant database's lifecycle: creating and deleting it, applying migrations, diagnosing
 * the connection, seeding data with or without admin credentials, resetting it, and stripping role
 * permissions according to a subscription plan.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

public interface ITenantProvisioningService
{
    Task<bool> ProvisionTenantDatabaseAsync(Tenant tenant);
    Task<Result<bool>> ApplyMigrationsAsync(Guid tenantId);
    Task<TenantConnectionDiagnoseDto> DiagnoseTenantConnectionAsync(Guid tenantId);
    Task<Result<bool>> SeedTenantDataAsync(Guid tenantId);
    Task<Result<bool>> SeedTenantDataAsync(Guid tenantId, string adminEmail, string adminPassword);
    Task<bool> DeprovisionTenantDatabaseAsync(Tenant tenant);
    /// <summary>
    /// Admin email and password are optional here, unlike the seeding overload that requires both.
    /// </summary>
    Task<Result<bool>> ResetTenantDatabaseAsync(Guid tenantId, string? adminEmail = null, string? adminPassword = null);
    Task StripRolePermissionsForPlanAsync(Guid tenantId, SubscriptionPlan plan);
}
