/*
 * Declares onboarding template management and the per-employee onboarding workflow.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Onboarding;

namespace HRSystem.Application.Interfaces;

public interface IOnboardingService
{
    Task<Result<List<OnboardingTemplateDto>>> GetTemplatesAsync();
    Task<Result<OnboardingTemplateDto>> GetTemplateAsync(Guid id);
    Task<Result<OnboardingTemplateDto>> CreateTemplateAsync(CreateOnboardingTemplateDto dto);
    Task<Result<OnboardingTemplateDto>> UpdateTemplateAsync(Guid id, UpdateOnboardingTemplateDto dto);
    Task<Result<bool>> DeleteTemplateAsync(Guid id);

    /// <summary>
    /// Starting onboarding takes an employee id and an optional template id that defaults to null.
    /// </summary>
    Task<Result<OnboardingInstanceDto>> StartOnboardingAsync(Guid employeeId, Guid? templateId = null);
    Task<Result<OnboardingInstanceDto>> GetInstanceByEmployeeAsync(Guid employeeId);
    /// <summary>
    /// Completing a task needs the instance id, the task id and the id of the user completing it.
    /// </summary>
    Task<Result<OnboardingInstanceDto>> CompleteTaskAsync(Guid instanceId, Guid taskId, Guid completedByUserId);
    /// <summary>
    /// Marking an instance complete returns a bool Result, not the updated instance.
    /// </summary>
    Task<Result<bool>> MarkInstanceCompleteAsync(Guid instanceId);
}
