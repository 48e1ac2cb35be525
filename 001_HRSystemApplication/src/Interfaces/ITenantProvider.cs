/*
 * Tracks the current tenant id and resolves connection strings for the current or a specified
 * tenant.
 */
namespace HRSystem.Application.Interfaces;

public interface ITenantProvider
{
    Guid GetCurrentTenantId();
    Task<string?> GetTenantConnectionStringAsync();
    Task<string?> GetTenantConnectionStringAsync(Guid tenantId);
    void SetTenantId(Guid tenantId);
    bool HasTenantContext();
}
