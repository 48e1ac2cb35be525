/*
 * Manages onboarding templates, which are named lists of ordered task definitions, and
 * per-employee onboarding instances built from them. Every public method returns a Result, and
 * exceptions are logged and turned into Failure results. Template methods read, create, replace
 * and delete templates, and treat IsDeleted records as missing. StartOnboardingAsync copies a
 * template's task definitions into task items for one employee, or returns that employee's
 * existing instance. CompleteTaskAsync then ticks items off and closes the instance once every
 * item is done. Each successful path calls IUnitOfWork.SaveChangesAsync after its repository
 * calls, then maps entities to DTOs through the two static mappers.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Onboarding;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

public class OnboardingService : IOnboardingService
{
    private readonly IOnboardingRepository _onboardingRepository;
    private readonly IOnboardingInstanceRepository _instanceRepository;
    private readonly IEmployeeRepository _employeeRepository;
    private readonly ILogger<OnboardingService> _logger;
    /// <summary>
    /// Commits what the repository Add, Update and Delete calls have staged; each successful path
    /// ends with its SaveChangesAsync before returning.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    public OnboardingService(
        IOnboardingRepository onboardingRepository,
        IOnboardingInstanceRepository instanceRepository,
        IEmployeeRepository employeeRepository,
        ILogger<OnboardingService> logger,
        IUnitOfWork unitOfWork)
    {
        _onboardingRepository = onboardingRepository;
        _instanceRepository = instanceRepository;
        _employeeRepository = employeeRepository;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    public async Task<Result<List<OnboardingTemplateDto>>> GetTemplatesAsync()
    {
        try
        {
            var templates = await _onboardingRepository.GetAllAsync();
            await _unitOfWork.SaveChangesAsync();
            // The full list is loaded and soft-deleted templates are filtered out in memory, so
            // callers see only rows with IsDeleted false.
            return Result<List<OnboardingTemplateDto>>.Success(
                templates.Where(t => !t.IsDeleted).Select(MapTemplate).ToList());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting onboarding templates");
            return Result<List<OnboardingTemplateDto>>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<OnboardingTemplateDto>> GetTemplateAsync(Guid id)
    {
        try
        {
            var template = await _onboardingRepository.GetByIdAsync(id);
            // A missing template and a soft-deleted one both give "Template not found", so callers
            // cannot tell them apart.
            if (template == null || template.IsDeleted)
                return Result<OnboardingTemplateDto>.Failure("Template not found");

            await _unitOfWork.SaveChangesAsync();
            return Result<OnboardingTemplateDto>.Success(MapTemplate(template));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting onboarding template {Id}", id);
            return Result<OnboardingTemplateDto>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<OnboardingTemplateDto>> CreateTemplateAsync(CreateOnboardingTemplateDto dto)
    {
        // This check runs before the try block and returns a Failure directly; a Name of "   "
        // fails here as well as null or empty.
        if (string.IsNullOrWhiteSpace(dto.Name))
            return Result<OnboardingTemplateDto>.Failure("Name is required");

        try
        {
            // Definitions are copied field by field from the DTO, and no Ids are set here, so the
            // returned DTO carries whatever Ids the entities hold once they are added and saved.
            var template = new OnboardingTemplate
            {
                Name = dto.Name,
                Description = dto.Description,
                TaskDefinitions = dto.TaskDefinitions.Select(t => new OnboardingTaskDefinition
                {
                    Title = t.Title,
                    Description = t.Description,
                    SortOrder = t.SortOrder,
                    IsRequired = t.IsRequired,
                    AssignedRoleId = t.AssignedRoleId
                }).ToList()
            };

            await _onboardingRepository.AddAsync(template);
            await _unitOfWork.SaveChangesAsync();
            return Result<OnboardingTemplateDto>.Success(MapTemplate(template));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating onboarding template");
            return Result<OnboardingTemplateDto>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<OnboardingTemplateDto>> UpdateTemplateAsync(Guid id, UpdateOnboardingTemplateDto dto)
    {
        // Guid.Empty is rejected before any lookup, whereas GetTemplateAsync passes any id
        // straight to the repository.
        if (id == Guid.Empty) return Result<OnboardingTemplateDto>.Failure("Template ID cannot be empty");
        if (string.IsNullOrWhiteSpace(dto.Name)) return Result<OnboardingTemplateDto>.Failure("Name is required");

        try
        {
            var template = await _onboardingRepository.GetByIdAsync(id);
            if (template == null || template.IsDeleted)
                return Result<OnboardingTemplateDto>.Failure("Template not found");

            template.Name = dto.Name;
            template.Description = dto.Description;
            // IsActive is only set through an update; creation leaves it at the entity's default.
            template.IsActive = dto.IsActive;
            // Replaces the definitions rather than merging them: the list is cleared and new
            // definition objects are built from the DTO, so Ids of earlier definitions are not
            // carried over.
            template.TaskDefinitions.Clear();
            foreach (var t in dto.TaskDefinitions)
            {
                template.TaskDefinitions.Add(new OnboardingTaskDefinition
                {
                    Title = t.Title,
                    Description = t.Description,
                    SortOrder = t.SortOrder,
                    IsRequired = t.IsRequired,
                    AssignedRoleId = t.AssignedRoleId
                });
            }

            await _onboardingRepository.UpdateAsync(template);
            await _unitOfWork.SaveChangesAsync();
            return Result<OnboardingTemplateDto>.Success(MapTemplate(template));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating onboarding template {Id}", id);
            return Result<OnboardingTemplateDto>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<bool>> DeleteTemplateAsync(Guid id)
    {
        if (id == Guid.Empty) return Result<bool>.Failure("Template ID cannot be empty");

        try
        {
            var template = await _onboardingRepository.GetByIdAsync(id);
            if (template == null || template.IsDeleted)
                return Result<bool>.Failure("Template not found");

            // Deletion is refused while any instance references this template, as reported by
            // HasInstancesForTemplateAsync; the check happens before DeleteAsync so nothing is
            // staged on refusal.
            if (await _instanceRepository.HasInstancesForTemplateAsync(id))
                return Result<bool>.Failure("Cannot delete template with active instances");

            // DeleteAsync receives only the id; the entity loaded above serves just the existence
            // and IsDeleted check.
            await _onboardingRepository.DeleteAsync(id);
            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting onboarding template {Id}", id);
            return Result<bool>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<OnboardingInstanceDto>> StartOnboardingAsync(Guid employeeId, Guid? templateId = null)
    {
        if (employeeId == Guid.Empty) return Result<OnboardingInstanceDto>.Failure("Employee ID cannot be empty");
        // A null templateId means the active default template is used, but an explicitly passed
        // Guid.Empty is rejected.
        if (templateId.HasValue && templateId.Value == Guid.Empty) return Result<OnboardingInstanceDto>.Failure("Template ID cannot be empty");

        try
        {
            var employee = await _employeeRepository.GetByIdAsync(employeeId);
            if (employee == null) return Result<OnboardingInstanceDto>.Failure("Employee not found");

            // One instance per employee: if one already exists it is returned unchanged and
            // templateId is ignored, so calling again with another template does not restart
            // onboarding.
            var existing = await _instanceRepository.GetByEmployeeAsync(employeeId);
            if (existing != null)
            {
                await _unitOfWork.SaveChangesAsync();
                return Result<OnboardingInstanceDto>.Success(MapInstance(existing));
            }

            OnboardingTemplate? template;
            if (templateId.HasValue)
            {
                template = await _onboardingRepository.GetByIdAsync(templateId.Value);
                if (template == null || template.IsDeleted) return Result<OnboardingInstanceDto>.Failure("Template not found");
            }
            else
            {
                // Which template counts as the active default is decided by GetActiveDefaultAsync;
                // only a null result is rejected here.
                template = await _onboardingRepository.GetActiveDefaultAsync();
                if (template == null) return Result<OnboardingInstanceDto>.Failure("No active onboarding template found");
            }

            // Task items are a snapshot of the definitions: Title, Description and SortOrder are
            // copied, with DefinitionId linking back, so later template edits do not change this
            // text. IsRequired and AssignedRoleId are not copied. Definitions with SortOrder 3, 1,
            // 2 become items in the order 1, 2, 3.
            var instance = new OnboardingInstance
            {
                EmployeeId = employeeId,
                TemplateId = template.Id,
                Tasks = template.TaskDefinitions
                    .OrderBy(d => d.SortOrder)
                    .Select(d => new OnboardingTaskItem
                    {
                        DefinitionId = d.Id,
                        Title = d.Title,
                        Description = d.Description,
                        SortOrder = d.SortOrder,
                        IsCompleted = false
                    }).ToList()
            };

            await _instanceRepository.AddAsync(instance);

            // The instance is read back by id after AddAsync and before SaveChangesAsync, and that
            // copy is mapped; if the read returns null, MapInstance throws and the catch returns a
            // Failure.
            var reloaded = await _instanceRepository.GetByIdAsync(instance.Id);

            await _unitOfWork.SaveChangesAsync();
            return Result<OnboardingInstanceDto>.Success(MapInstance(reloaded!));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error starting onboarding for employee {EmployeeId}", employeeId);
            return Result<OnboardingInstanceDto>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<OnboardingInstanceDto>> GetInstanceByEmployeeAsync(Guid employeeId)
    {
        try
        {
            // No Guid.Empty check is made here; any id goes straight to the lookup.
            var instance = await _instanceRepository.GetByEmployeeAsync(employeeId);
            if (instance == null) return Result<OnboardingInstanceDto>.Failure("No onboarding instance found for this employee");

            await _unitOfWork.SaveChangesAsync();
            return Result<OnboardingInstanceDto>.Success(MapInstance(instance));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting onboarding instance");
            return Result<OnboardingInstanceDto>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<OnboardingInstanceDto>> CompleteTaskAsync(Guid instanceId, Guid taskId, Guid completedByUserId)
    {
        if (instanceId == Guid.Empty) return Result<OnboardingInstanceDto>.Failure("Instance ID cannot be empty");
        if (taskId == Guid.Empty) return Result<OnboardingInstanceDto>.Failure("Task ID cannot be empty");

        try
        {
            var instance = await _instanceRepository.GetByIdAsync(instanceId);
            if (instance == null) return Result<OnboardingInstanceDto>.Failure("Instance not found");

            // The task is searched only within this instance, so a task id that belongs to another
            // instance gives "Task not found".
            var task = instance.Tasks.FirstOrDefault(t => t.Id == taskId);
            if (task == null) return Result<OnboardingInstanceDto>.Failure("Task not found");

            // Completing an already completed task overwrites CompletedAt and CompletedByUserId
            // with this call's values; completedByUserId is not checked against Guid.Empty.
            task.IsCompleted = true;
            task.CompletedAt = DateTime.UtcNow;
            task.CompletedByUserId = completedByUserId;

            await _instanceRepository.UpdateTaskAsync(task);

            // The instance closes only when every item is completed, and items carry no IsRequired
            // flag. With three items, two already done, completing the third makes All true and
            // sets IsCompleted.
            if (instance.Tasks.All(t => t.IsCompleted))
            {
                // Nothing in this service sets IsCompleted back to false, so a completed instance
                // stays completed.
                instance.IsCompleted = true;
                instance.CompletedAt = DateTime.UtcNow;
                await _instanceRepository.UpdateAsync(instance);
            }

            // Read back after both updates so the mapped DTO reflects the staged task and instance
            // changes.
            var reloaded = await _instanceRepository.GetByIdAsync(instanceId);
            await _unitOfWork.SaveChangesAsync();
            return Result<OnboardingInstanceDto>.Success(MapInstance(reloaded!));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error completing onboarding task {TaskId}", taskId);
            return Result<OnboardingInstanceDto>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<bool>> MarkInstanceCompleteAsync(Guid instanceId)
    {
        if (instanceId == Guid.Empty) return Result<bool>.Failure("Instance ID cannot be empty");

        try
        {
            var instance = await _instanceRepository.GetByIdAsync(instanceId);
            if (instance == null) return Result<bool>.Failure("Instance not found");

            // Marks the instance complete without touching its task items, so items may stay
            // incomplete. Calling it again overwrites CompletedAt.
            instance.IsCompleted = true;
            instance.CompletedAt = DateTime.UtcNow;
            await _instanceRepository.UpdateAsync(instance);
            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error marking onboarding instance complete {InstanceId}", instanceId);
            return Result<bool>.Failure($"Error: {ex.Message}");
        }
    }

    /// <summary>
    /// Definitions are sorted by SortOrder; OrderBy is stable, so equal SortOrder values keep their
    /// stored order.
    /// </summary>
    private static OnboardingTemplateDto MapTemplate(OnboardingTemplate t) =>
        new(t.Id, t.Name, t.Description, t.IsActive,
            t.TaskDefinitions.OrderBy(d => d.SortOrder)
                .Select(d => new OnboardingTaskDefinitionDto(d.Id, d.Title, d.Description, d.SortOrder, d.IsRequired, d.AssignedRoleId))
                .ToList());

    /// <summary>
    /// A null Employee or Template navigation maps to "Unknown" instead of throwing, and task items
    /// are sorted by SortOrder.
    /// </summary>
    private static OnboardingInstanceDto MapInstance(OnboardingInstance i) =>
        new(i.Id, i.EmployeeId, i.Employee?.FullName ?? "Unknown",
            i.TemplateId, i.Template?.Name ?? "Unknown",
            i.IsCompleted, i.CompletedAt,
            i.Tasks.OrderBy(t => t.SortOrder)
                .Select(t => new OnboardingTaskItemDto(t.Id, t.Title, t.Description, t.IsCompleted, t.CompletedAt, t.SortOrder))
                .ToList());
}
