/*
 * Tenant-level operations returning Result: resolving tenants by domain for validation, public
 * info or full details, listing, creating including trial signup, updating, activating or
 * suspending, and database maintenance such as migrations, permission reseeding, seeding and
 * reset.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

public interface ITenantService
{
    Task<Result<TenantValidationDto>> ValidateTenantDomainAsync(string domain);
    Task<Result<TenantPublicDto>> GetPublicTenantInfoAsync(string domain);
    Task<Result<TenantDto>> GetTenantByDomainAsync(string domain);
    Task<Result<TenantDto>> GetTenantByIdAsync(Guid tenantId);
    Task<Result<List<TenantDto>>> GetAllTenantsAsync();
    Task<Result<TenantDto>> CreateTenantAsync(CreateTenantDto dto);
    Task<Result<TenantDto>> CreateTrialSignupAsync(TrialSignupDto dto);
    Task<Result<TenantDto>> UpdateTenantAsync(UpdateTenantDto dto);
    Task<Result<bool>> ActivateTenantAsync(Guid tenantId);
    Task<Result<bool>> SuspendTenantAsync(Guid tenantId);
    Task<Result<bool>> ApplyMigrationsAsync(Guid tenantId);

    Task<Result<bool>> ReseedPermissionsAsync(Guid tenantId);

    Task<Result<bool>> SeedTenantDataAsync(Guid tenantId, SeedTenantAdminDto dto);

    /// <summary>
    /// The admin DTO is optional here, while SeedTenantDataAsync requires it.
    /// </summary>
    Task<Result<bool>> ResetTenantDatabaseAsync(Guid tenantId, SeedTenantAdminDto? dto = null);
}
