/*
 * Declares storage for offboarding instances and their task items; unlike the template repository,
 * it does not extend IRepository.
 */
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

public interface IOffboardingInstanceRepository
{
    Task<OffboardingInstance?> GetByIdAsync(Guid id);
    Task<OffboardingInstance?> GetByEmployeeAsync(Guid employeeId);
    Task<OffboardingInstance> AddAsync(OffboardingInstance instance);
    Task UpdateAsync(OffboardingInstance instance);
    /// <summary>
    /// UpdateTaskAsync returns a nullable task item, so callers must handle null.
    /// </summary>
    Task<OffboardingTaskItem?> UpdateTaskAsync(OffboardingTaskItem task);
    Task<bool> HasInstancesForTemplateAsync(Guid templateId);
}
