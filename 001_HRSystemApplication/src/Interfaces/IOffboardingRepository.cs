/*
 * Declares offboarding template storage, adding a nullable lookup of the active default template.
 */
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

public interface IOffboardingRepository : IRepository<OffboardingTemplate>
{
    Task<OffboardingTemplate?> GetActiveDefaultAsync();
}
