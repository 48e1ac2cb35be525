/*
 * Declares offboarding template management and the per-employee offboarding workflow.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Offboarding;

namespace HRSystem.Application.Interfaces;

public interface IOffboardingService
{
    Task<Result<List<OffboardingTemplateDto>>> GetTemplatesAsync();
    Task<Result<OffboardingTemplateDto>> GetTemplateAsync(Guid id);
    Task<Result<OffboardingTemplateDto>> CreateTemplateAsync(CreateOffboardingTemplateDto dto);
    Task<Result<OffboardingTemplateDto>> UpdateTemplateAsync(Guid id, UpdateOffboardingTemplateDto dto);
    Task<Result<bool>> DeleteTemplateAsync(Guid id);

    /// <summary>
    /// Starting offboarding takes a single DTO, whereas starting onboarding takes an employee id
    /// and an optional template id.
    /// </summary>
    Task<Result<OffboardingInstanceDto>> StartOffboardingAsync(StartOffboardingDto dto);
    Task<Result<OffboardingInstanceDto>> GetInstanceByEmployeeAsync(Guid employeeId);
    /// <summary>
    /// Completing a task needs the instance id, the task id and the id of the user completing it.
    /// </summary>
    Task<Result<OffboardingInstanceDto>> CompleteTaskAsync(Guid instanceId, Guid taskId, Guid completedByUserId);
    /// <summary>
    /// Marking an instance complete returns a bool Result, not the updated instance.
    /// </summary>
    Task<Result<bool>> MarkInstanceCompleteAsync(Guid instanceId);
}
