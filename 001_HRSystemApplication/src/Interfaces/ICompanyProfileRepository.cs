/*
 * Storage for the company profile and its business hours; GetAsync takes no key, while
 * GetByIdAsync loads a profile by id.
 */
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

public interface ICompanyProfileRepository
{
    Task<CompanyProfile?> GetAsync();
    Task<CompanyProfile?> GetTrackedAsync();
    Task<CompanyProfile?> GetByIdAsync(Guid id);
    Task<CompanyProfile> AddAsync(CompanyProfile companyProfile);
    Task UpdateAsync(CompanyProfile companyProfile);
    Task<bool> ExistsAsync();
    /// <summary>
    /// Business hours are read per profile id but written back as a whole list.
    /// </summary>
    Task<List<BusinessHours>> GetBusinessHoursAsync(Guid companyProfileId);
    Task UpdateBusinessHoursAsync(List<BusinessHours> businessHours);
}
