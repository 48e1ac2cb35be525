/*
 * Manages offboarding templates, which are named lists of task definitions, and per-employee
 * offboarding instances that copy those definitions into tasks that can be ticked off. Each public
 * method checks its input, works through the repositories, calls the unit of work's
 * SaveChangesAsync on its success path, and returns a Result. Exceptions raised inside the try
 * blocks are logged and returned as a failure carrying the exception message. Starting offboarding
 * marks the employee terminated, deactivates the linked user and builds an instance from a chosen
 * or default template. Completing tasks can complete the whole instance, and two static mappers
 * build the DTOs with task lists sorted by SortOrder.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Offboarding;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services
{
    public class OffboardingService : IOffboardingService
    {
        private readonly IOffboardingRepository _offboardingRepository;
        private readonly IOffboardingInstanceRepository _instanceRepository;
        private readonly IEmployeeRepository _employeeRepository;
        private readonly IUserRepository _userRepository;
        /// <summary>
        /// Each public method ends its success path with a call to this unit of work after its
        /// repository calls.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;
        private readonly ILogger<OffboardingService> _logger;

        public OffboardingService(
            IOffboardingRepository offboardingRepository,
            IOffboardingInstanceRepository instanceRepository,
            IEmployeeRepository employeeRepository,
            IUserRepository userRepository,
            ILogger<OffboardingService> logger,
            IUnitOfWork unitOfWork)
        {
            _offboardingRepository = offboardingRepository;
            _instanceRepository = instanceRepository;
            _employeeRepository = employeeRepository;
            _userRepository = userRepository;
            _logger = logger;
            _unitOfWork = unitOfWork;
        }

        public async Task<Result<List<OffboardingTemplateDto>>> GetTemplatesAsync()
        {
            try
            {
                // Soft-deleted templates are still loaded here and only filtered out in memory
                // below; if nothing remains, the result is a success holding an empty list.
                var templates = await _offboardingRepository.GetAllAsync();
                await _unitOfWork.SaveChangesAsync();
                return Result<List<OffboardingTemplateDto>>.Success(
                    System.Linq.Enumerable.ToList(
                        System.Linq.Enumerable.Select(
                            System.Linq.Enumerable.Where(templates, t => !t.IsDeleted),
                            MapTemplate)));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting offboarding templates");
                return Result<List<OffboardingTemplateDto>>.Failure($"Error: {ex.Message}");
            }
        }

        public async Task<Result<OffboardingTemplateDto>> GetTemplateAsync(Guid id)
        {
            try
            {
                var template = await _offboardingRepository.GetByIdAsync(id);
                // A missing template and a soft-deleted one give the same failure, so callers
                // cannot tell them apart.
                if (template == null || template.IsDeleted)
                    return Result<OffboardingTemplateDto>.Failure("Template not found");

                await _unitOfWork.SaveChangesAsync();
                return Result<OffboardingTemplateDto>.Success(MapTemplate(template));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting offboarding template {Id}", id);
                return Result<OffboardingTemplateDto>.Failure($"Error: {ex.Message}");
            }
        }

        public async Task<Result<OffboardingTemplateDto>> CreateTemplateAsync(CreateOffboardingTemplateDto dto)
        {
            // This check runs before the try, so anything thrown while reading dto here is not
            // caught by this method's handler; a name that is only whitespace is rejected.
            if (string.IsNullOrWhiteSpace(dto.Name))
                return Result<OffboardingTemplateDto>.Failure("Name is required");

            try
            {
                // Each incoming definition is copied field by field into a new entity. An empty
                // TaskDefinitions list yields a template with no tasks, which later produces
                // instances with no tasks.
                var template = new OffboardingTemplate
                {
                    Name = dto.Name, Description = dto.Description,
                    TaskDefinitions = System.Linq.Enumerable.ToList(
                        System.Linq.Enumerable.Select(dto.TaskDefinitions, t => new OffboardingTaskDefinition
                        {
                            Title = t.Title, Description = t.Description,
                            SortOrder = t.SortOrder, IsRequired = t.IsRequired,
                            AssignedRoleId = t.AssignedRoleId
                        }))
                };
                await _offboardingRepository.AddAsync(template);
                await _unitOfWork.SaveChangesAsync();
                return Result<OffboardingTemplateDto>.Success(MapTemplate(template));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating offboarding template");
                return Result<OffboardingTemplateDto>.Failure($"Error: {ex.Message}");
            }
        }

        public async Task<Result<OffboardingTemplateDto>> UpdateTemplateAsync(Guid id, UpdateOffboardingTemplateDto dto)
        {
            // An empty id is rejected before any repository call is made.
            if (id == Guid.Empty)
                return Result<OffboardingTemplateDto>.Failure("Template ID cannot be empty");
            if (string.IsNullOrWhiteSpace(dto.Name))
                return Result<OffboardingTemplateDto>.Failure("Name is required");

            try
            {
                var template = await _offboardingRepository.GetByIdAsync(id);
                if (template == null || template.IsDeleted)
                    return Result<OffboardingTemplateDto>.Failure("Template not found");

                template.Name = dto.Name;
                template.Description = dto.Description;
                // IsActive is taken from the DTO only on update; CreateTemplateAsync never sets
                // it.
                template.IsActive = dto.IsActive;

                // Definitions are replaced wholesale rather than matched by id, so the incoming
                // list fully decides the template's tasks, and an empty list leaves the template
                // with none.
                template.TaskDefinitions.Clear();
                foreach (var t in dto.TaskDefinitions)
                {
                    template.TaskDefinitions.Add(new OffboardingTaskDefinition
                    {
                        Title = t.Title, Description = t.Description,
                        SortOrder = t.SortOrder, IsRequired = t.IsRequired,
                        AssignedRoleId = t.AssignedRoleId
                    });
                }

                await _offboardingRepository.UpdateAsync(template);
                await _unitOfWork.SaveChangesAsync();
                return Result<OffboardingTemplateDto>.Success(MapTemplate(template));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating offboarding template {Id}", id);
                return Result<OffboardingTemplateDto>.Failure($"Error: {ex.Message}");
            }
        }

        public async Task<Result<bool>> DeleteTemplateAsync(Guid id)
        {
            if (id == Guid.Empty)
                return Result<bool>.Failure("Template ID cannot be empty");

            try
            {
                var template = await _offboardingRepository.GetByIdAsync(id);
                if (template == null || template.IsDeleted)
                    return Result<bool>.Failure("Template not found");

                // Deletion is refused whenever the instance repository reports instances for this
                // template, so a template that has been used stays in place.
                var hasInstances = await _instanceRepository.HasInstancesForTemplateAsync(id);
                if (hasInstances)
                    return Result<bool>.Failure("Cannot delete template with active instances");

                await _offboardingRepository.DeleteAsync(id);
                await _unitOfWork.SaveChangesAsync();
                return Result<bool>.Success(true);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting offboarding template {Id}", id);
                return Result<bool>.Failure($"Error: {ex.Message}");
            }
        }

        public async Task<Result<OffboardingInstanceDto>> StartOffboardingAsync(StartOffboardingDto dto)
        {
            if (dto.EmployeeId == Guid.Empty)
                return Result<OffboardingInstanceDto>.Failure("Employee ID cannot be empty");
            // A missing TemplateId means the active default template is used, but a TemplateId
            // that is present and empty is rejected.
            if (dto.TemplateId.HasValue && dto.TemplateId.Value == Guid.Empty)
                return Result<OffboardingInstanceDto>.Failure("Template ID cannot be empty");

            try
            {
                var employee = await _employeeRepository.GetByIdAsync(dto.EmployeeId);
                if (employee == null)
                    return Result<OffboardingInstanceDto>.Failure("Employee not found");

                // If the employee already has an instance, it is returned unchanged as a success.
                // No status change, user deactivation or new instance happens, and the supplied
                // template and termination details are ignored. Because this check comes before
                // the template lookup, a bad TemplateId still succeeds in that case.
                var existing = await _instanceRepository.GetByEmployeeAsync(dto.EmployeeId);
                if (existing != null)
                {
                    await _unitOfWork.SaveChangesAsync();
                    return Result<OffboardingInstanceDto>.Success(MapInstance(existing));
                }

                OffboardingTemplate? template;
                if (dto.TemplateId.HasValue)
                {
                    template = await _offboardingRepository.GetByIdAsync(dto.TemplateId.Value);
                    if (template == null || template.IsDeleted)
                        return Result<OffboardingInstanceDto>.Failure("Template not found");
                }
                else
                {
                    // Unlike the explicit lookup above, the IsDeleted flag is not checked on the
                    // default template here; only a null result fails.
                    template = await _offboardingRepository.GetActiveDefaultAsync();
                    if (template == null)
                        return Result<OffboardingInstanceDto>.Failure("No active offboarding template found");
                }

                // Update employee status
                employee.EmploymentStatus = EmploymentStatus.Terminated;
                // DateOnly.FromDateTime keeps just the calendar day of the value, with no
                // time-zone conversion, so a value at 23:30 keeps its own day. With no date given,
                // the current UTC day is used.
                employee.TerminationDate = dto.TerminationDate.HasValue
                    ? DateOnly.FromDateTime(dto.TerminationDate.Value)
                    : DateOnly.FromDateTime(DateTime.UtcNow);
                employee.TerminationReason = dto.TerminationReason;
                await _employeeRepository.UpdateAsync(employee);

                // Deactivate user
                if (employee.User != null)
                {
                    // The user is only deactivated when the Employee's User navigation is
                    // non-null; otherwise this step is skipped silently.
                    employee.User.IsActive = false;
                    await _userRepository.UpdateAsync(employee.User);
                }

                // The instance stores dto.TerminationDate exactly as supplied, so it can be null
                // even though the employee record received today's UTC date above.
                var instance = new OffboardingInstance
                {
                    EmployeeId = dto.EmployeeId,
                    TemplateId = template.Id,
                    TerminationDate = dto.TerminationDate,
                    TerminationReason = dto.TerminationReason,
                    Tasks = System.Linq.Enumerable.ToList(
                        System.Linq.Enumerable.Select(
                            System.Linq.Enumerable.OrderBy(template.TaskDefinitions, d => d.SortOrder),
                            d => new OffboardingTaskItem
                            {
                                DefinitionId = d.Id,
                                Title = d.Title,
                                Description = d.Description,
                                SortOrder = d.SortOrder,
                                IsCompleted = false
                            }))
                };

                await _instanceRepository.AddAsync(instance);

                // The new instance is read back through the repository so the DTO is built from
                // what the lookup returns, including the Employee and Template that MapInstance
                // reads. This relies on the lookup finding the just-added instance before
                // SaveChangesAsync runs.
                var reloaded = await _instanceRepository.GetByIdAsync(instance.Id);
                await _unitOfWork.SaveChangesAsync();
                return Result<OffboardingInstanceDto>.Success(MapInstance(reloaded!));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error starting offboarding for employee {EmployeeId}", dto.EmployeeId);
                return Result<OffboardingInstanceDto>.Failure($"Error: {ex.Message}");
            }
        }

        public async Task<Result<OffboardingInstanceDto>> GetInstanceByEmployeeAsync(Guid employeeId)
        {
            try
            {
                // No empty-id check is made here; Guid.Empty simply goes to the lookup and
                // normally ends in the not-found failure.
                var instance = await _instanceRepository.GetByEmployeeAsync(employeeId);
                if (instance == null)
                    return Result<OffboardingInstanceDto>.Failure("No offboarding instance found for this employee");

                await _unitOfWork.SaveChangesAsync();
                return Result<OffboardingInstanceDto>.Success(MapInstance(instance));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting offboarding instance");
                return Result<OffboardingInstanceDto>.Failure($"Error: {ex.Message}");
            }
        }

        public async Task<Result<OffboardingInstanceDto>> CompleteTaskAsync(Guid instanceId, Guid taskId, Guid completedByUserId)
        {
            if (instanceId == Guid.Empty)
                return Result<OffboardingInstanceDto>.Failure("Instance ID cannot be empty");
            if (taskId == Guid.Empty)
                return Result<OffboardingInstanceDto>.Failure("Task ID cannot be empty");

            try
            {
                var instance = await _instanceRepository.GetByIdAsync(instanceId);
                if (instance == null)
                    return Result<OffboardingInstanceDto>.Failure("Instance not found");

                // The task is searched only within this instance's Tasks, so a task id that
                // belongs to another instance gives "Task not found".
                var task = System.Linq.Enumerable.FirstOrDefault(instance.Tasks, t => t.Id == taskId);
                if (task == null)
                    return Result<OffboardingInstanceDto>.Failure("Task not found");

                // Completing a task that is already complete overwrites its CompletedAt and
                // CompletedByUserId with the new call's values.
                task.IsCompleted = true;
                task.CompletedAt = DateTime.UtcNow;
                task.CompletedByUserId = completedByUserId;
                await _instanceRepository.UpdateTaskAsync(task);

                // Check if all tasks are complete
                var allComplete = System.Linq.Enumerable.All(instance.Tasks, t => t.IsCompleted);
                if (allComplete)
                {
                    instance.IsCompleted = true;
                    instance.CompletedAt = DateTime.UtcNow;
                    await _instanceRepository.UpdateAsync(instance);
                }

                // The instance is reloaded so the returned DTO reflects the task and instance
                // updates staged above.
                var reloaded = await _instanceRepository.GetByIdAsync(instanceId);
                await _unitOfWork.SaveChangesAsync();
                return Result<OffboardingInstanceDto>.Success(MapInstance(reloaded!));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error completing offboarding task {TaskId}", taskId);
                return Result<OffboardingInstanceDto>.Failure($"Error: {ex.Message}");
            }
        }

        public async Task<Result<bool>> MarkInstanceCompleteAsync(Guid instanceId)
        {
            if (instanceId == Guid.Empty)
                return Result<bool>.Failure("Instance ID cannot be empty");

            try
            {
                var instance = await _instanceRepository.GetByIdAsync(instanceId);
                if (instance == null)
                    return Result<bool>.Failure("Instance not found");

                // The instance is forced to complete whatever the state of its tasks. If it was
                // already complete, CompletedAt is overwritten with the current time.
                instance.IsCompleted = true;
                instance.CompletedAt = DateTime.UtcNow;
                await _instanceRepository.UpdateAsync(instance);

                await _unitOfWork.SaveChangesAsync();
                return Result<bool>.Success(true);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error marking offboarding instance complete {InstanceId}", instanceId);
                return Result<bool>.Failure($"Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Definitions are sorted by SortOrder; OrderBy is stable, so equal SortOrder values keep
        /// their collection order.
        /// </summary>
        private static OffboardingTemplateDto MapTemplate(OffboardingTemplate t) => new(
            t.Id, t.Name, t.Description, t.IsActive,
            System.Linq.Enumerable.ToList(
                System.Linq.Enumerable.Select(
                    System.Linq.Enumerable.OrderBy(t.TaskDefinitions, d => d.SortOrder),
                    d => new OffboardingTaskDefinitionDto(d.Id, d.Title, d.Description, d.SortOrder, d.IsRequired, d.AssignedRoleId))));

        /// <summary>
        /// When the Employee or Template navigation is null, the DTO shows "Unknown" instead of the
        /// name, and tasks are listed in SortOrder.
        /// </summary>
        private static OffboardingInstanceDto MapInstance(OffboardingInstance i) => new(
            i.Id, i.EmployeeId, i.Employee?.FullName ?? "Unknown", i.TemplateId,
            i.Template?.Name ?? "Unknown", i.IsCompleted, i.CompletedAt,
            i.TerminationDate, i.TerminationReason,
            System.Linq.Enumerable.ToList(
                System.Linq.Enumerable.Select(
                    System.Linq.Enumerable.OrderBy(i.Tasks, t => t.SortOrder),
                    t => new OffboardingTaskItemDto(t.Id, t.Title, t.Description, t.IsCompleted, t.CompletedAt, t.SortOrder))));
    }
}
