using HRSystem.Domain.Entities;

namespace HRSystem.Domain.Interfaces;

/// <summary>
/// Super-admin users of the master catalog.
/// </summary>
public interface ITenantUserRepository
{
    Task<TenantUser?> GetSuperAdminByEmailAsync(string email);
    Task<TenantUser?> GetSuperAdminByIdAsync(Guid id);
}
