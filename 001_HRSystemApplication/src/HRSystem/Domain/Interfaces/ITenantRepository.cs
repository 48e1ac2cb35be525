/*
 * Reads and writes tenants by id or by domain; the nullable lookups signal no match, and
 * DomainExistsAsync checks whether a domain is already taken.
 */
using HRSystem.Domain.Entities;

namespace HRSystem.Domain.Interfaces;

/// <summary>
/// Tenants in the master catalog.
/// </summary>
public interface ITenantRepository
{
    Task<Tenant?> GetByIdAsync(Guid id);
    Task<Tenant?> GetByDomainAsync(string domain);
    Task<List<Tenant>> GetAllAsync();
    Task<bool> DomainExistsAsync(string domain);
    Task<Tenant> AddAsync(Tenant tenant);
    Task UpdateAsync(Tenant tenant);
}
