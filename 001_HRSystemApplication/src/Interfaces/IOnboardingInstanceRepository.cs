/*
 * Declares storage for onboarding instances and their task items; unlike the template repository,
 * it does not extend IRepository.
 */
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

public interface IOnboardingInstanceRepository
{
    Task<OnboardingInstance?> GetByIdAsync(Guid id);
    Task<OnboardingInstance?> GetByEmployeeAsync(Guid employeeId);
    Task<OnboardingInstance> AddAsync(OnboardingInstance instance);
    Task UpdateAsync(OnboardingInstance instance);
    /// <summary>
    /// UpdateTaskAsync returns a nullable task item, so callers must handle null.
    /// </summary>
    Task<OnboardingTaskItem?> UpdateTaskAsync(OnboardingTaskItem task);
    Task<bool> HasInstancesForTemplateAsync(Guid templateId);
}
