/*
 * Application service for performance goals: creating, reading, fully editing, quick progress
 * edits, deleting and paged listing. Each write validates input and returns a Failure result for
 * bad requests, changes the entity through the goal repository, logs, sends a notification,
 * reloads the goal with its related data and then commits through the unit of work before mapping
 * to a DTO. Both edit paths share one static helper that keeps progress and status consistent.
 * Notification errors are swallowed and logged, while any other exception is logged and rethrown
 * to the caller.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Notification;
using HRSystem.Application.DTOs.Performance;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

public class PerformanceGoalService : IPerformanceGoalService
{
    private readonly IPerformanceGoalRepository _goalRepository;
    private readonly IEmployeeRepository _employeeRepository;
    private readonly INotificationService _notificationService;
    private readonly ILogger<PerformanceGoalService> _logger;
    private readonly IUnitOfWork _unitOfWork;

    public PerformanceGoalService(IPerformanceGoalRepository goalRepository, IEmployeeRepository employeeRepository, INotificationService notificationService, ILogger<PerformanceGoalService> logger, IUnitOfWork unitOfWork)
    {
        _goalRepository = goalRepository;
        _employeeRepository = employeeRepository;
        _notificationService = notificationService;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Blank employee id, blank title or an unknown employee give a Failure without writing
    /// anything; a new goal always starts at 0% and NotStarted regardless of the DTO.
    /// </summary>
    public async Task<Result<PerformanceGoalDto>> CreateGoalAsync(CreatePerformanceGoalDto dto, Guid createdByEmployeeId)
    {
        try
        {
            if (dto.EmployeeId == Guid.Empty) return Result<PerformanceGoalDto>.Failure("Employee is required.");
            if (string.IsNullOrWhiteSpace(dto.Title)) return Result<PerformanceGoalDto>.Failure("Goal title is required.");

            var employee = await _employeeRepository.GetByIdAsync(dto.EmployeeId);
            if (employee is null) return Result<PerformanceGoalDto>.Failure("Employee not found.");

            // AssignedBy must be a real tenant employee: a bad claim (stale token, pre-reset
            // seed id) would otherwise abort the whole create on the FK. Omit it in that case.
            Guid? assignedByEmployeeId = null;
            // AssignedBy is only set when the creator differs from the goal's owner, so a goal an
            // employee creates for themselves has no assigner.
            if (createdByEmployeeId != Guid.Empty && createdByEmployeeId != dto.EmployeeId)
            {
                if (await _employeeRepository.GetByIdAsync(createdByEmployeeId) is not null)
                    assignedByEmployeeId = createdByEmployeeId;
                else
                    _logger.LogWarning("CreateGoal: EmployeeId claim {AssignerId} does not match a tenant employee; omitting AssignedBy", createdByEmployeeId);
            }

            var goal = new PerformanceGoal
            {
                EmployeeId = dto.EmployeeId,
                Title = dto.Title.Trim(),
                Description = dto.Description?.Trim(),
                Category = dto.Category,
                Priority = dto.Priority,
                DueDate = dto.DueDate,
                Progress = 0,
                Status = GoalStatus.NotStarted,
                AssignedByEmployeeId = assignedByEmployeeId,
            };

            await _goalRepository.AddAsync(goal);
            _logger.LogInformation("Performance goal {GoalId} created for employee {EmployeeId}", goal.Id, dto.EmployeeId);

            // No userId is passed, so the notification carries only the related goal id and type;
            // a failure here is logged inside NotifyAsync and does not stop the create.
            await NotifyAsync("Performance Goal Created",
                $"New goal '{goal.Title}' assigned to {employee.FullName}.",
                NotificationType.PerformanceUpdate, goal.Id, "PerformanceGoal");

            // MapToDto reads navigation data such as Employee, Department, Position and
            // AssignedByEmployee, so the goal is fetched again through GetDetailAsync instead of
            // mapping the new instance directly.
            var created = await _goalRepository.GetDetailAsync(goal.Id);
            await _unitOfWork.SaveChangesAsync();
            return Result<PerformanceGoalDto>.Success(MapToDto(created!));
        }
        catch (Exception ex)
        {
            // Rethrowing keeps the original stack trace, so unexpected errors reach the caller as
            // exceptions rather than as Failure results.
            _logger.LogError(ex, "Error creating performance goal");
            throw;
        }
    }

    public async Task<Result<PerformanceGoalDto>> GetGoalByIdAsync(Guid id)
    {
        try
        {
            var goal = await _goalRepository.GetDetailAsync(id);
            if (goal is null) return Result<PerformanceGoalDto>.Failure("Goal not found.");
            // SaveChangesAsync runs here even though nothing is modified, committing whatever the
            // unit of work is tracking.
            await _unitOfWork.SaveChangesAsync();
            return Result<PerformanceGoalDto>.Success(MapToDto(goal));
        }
        catch (Exception ex) { _logger.LogError(ex, "Error getting goal {Id}", id); throw; }
    }

    /// <summary>
    /// Every editable field is overwritten from the DTO, so omitted values such as Description or
    /// DueDate are replaced with what the DTO holds; only Status is kept when the DTO leaves it
    /// null.
    /// </summary>
    public async Task<Result<PerformanceGoalDto>> UpdateGoalAsync(Guid id, UpdatePerformanceGoalDto dto)
    {
        if (id == Guid.Empty) return Result<PerformanceGoalDto>.Failure("Goal ID cannot be empty");
        try
        {
            var goal = await _goalRepository.GetDetailAsync(id);
            if (goal is null) return Result<PerformanceGoalDto>.Failure("Goal not found.");

            // A cancelled goal is a dismissed record; editing it would resurrect it.
            if (goal.Status == GoalStatus.Cancelled)
                return Result<PerformanceGoalDto>.Failure("Cannot update a cancelled goal.");
            if (string.IsNullOrWhiteSpace(dto.Title)) return Result<PerformanceGoalDto>.Failure("Goal title is required.");
            // Range checks run before any field is assigned, so a rejected request leaves the
            // loaded entity unchanged.
            if (dto.Progress < 0 || dto.Progress > 100) return Result<PerformanceGoalDto>.Failure("Progress must be between 0 and 100.");

            // An explicit Completed needs 100%; for example Status=Completed with Progress=90
            // fails, while Status=InProgress with Progress=100 passes and is turned into Completed
            // by the coherence step.
            if (dto.Status == GoalStatus.Completed && dto.Progress < 100)
                return Result<PerformanceGoalDto>.Failure("Progress must be 100% before the goal can be marked completed.");

            goal.Title = dto.Title.Trim();
            goal.Description = dto.Description?.Trim();
            goal.Category = dto.Category;
            goal.Priority = dto.Priority;
            goal.DueDate = dto.DueDate;
            goal.Progress = dto.Progress;
            // A null Status keeps the current one, which the coherence step may still adjust from
            // the new progress.
            if (dto.Status.HasValue) goal.Status = dto.Status.Value;

            // Enforce the Progress↔Status invariant on every save.
            // Cancelled stays a deliberate manual choice.
            ApplyProgressStatusCoherence(goal);

            await _goalRepository.UpdateAsync(goal);
            _logger.LogInformation("Performance goal {GoalId} updated", id);

            // goal.Employee comes from the GetDetailAsync load above; the message uses the trimmed
            // title just assigned.
            await NotifyAsync("Performance Goal Updated",
                $"Goal '{goal.Title}' for {goal.Employee.FullName} has been updated.",
                NotificationType.PerformanceUpdate, goal.Id, "PerformanceGoal");

            var updated = await _goalRepository.GetDetailAsync(id);
            await _unitOfWork.SaveChangesAsync();
            return Result<PerformanceGoalDto>.Success(MapToDto(updated!));
        }
        catch (Exception ex) { _logger.LogError(ex, "Error updating goal {Id}", id); throw; }
    }

    /// <summary>
    /// The existence check turns a missing goal into a Failure before DeleteAsync is called, and
    /// the notification has no related entity id because the goal no longer exists.
    /// </summary>
    public async Task<Result<bool>> DeleteGoalAsync(Guid id)
    {
        if (id == Guid.Empty) return Result<bool>.Failure("Goal ID cannot be empty");
        try
        {
            if (!await _goalRepository.ExistsAsync(id)) return Result<bool>.Failure("Goal not found.");
            await _goalRepository.DeleteAsync(id);
            _logger.LogInformation("Performance goal {GoalId} deleted", id);
            await NotifyAsync("Performance Goal Deleted", "A performance goal has been deleted.", NotificationType.PerformanceUpdate);
            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex) { _logger.LogError(ex, "Error deleting goal {Id}", id); throw; }
    }

    /// <summary>
    /// Filtering and paging happen in the repository; only the items are mapped, and TotalCount,
    /// Page and PageSize are copied through unchanged.
    /// </summary>
    public async Task<Result<PagedResult<PerformanceGoalListDto>>> GetGoalsPagedAsync(PerformanceGoalFilterDto filter)
    {
        try
        {
            var paged = await _goalRepository.GetPagedAsync(filter);
            var dtos = paged.Items.Select(MapToListDto).ToList();
            await _unitOfWork.SaveChangesAsync();
            return Result<PagedResult<PerformanceGoalListDto>>.Success(
                new PagedResult<PerformanceGoalListDto>(dtos, paged.TotalCount, paged.Page, paged.PageSize));
        }
        catch (Exception ex) { _logger.LogError(ex, "Error getting paged goals"); throw; }
    }

    /// <summary>
    /// Quick progress update (slider). Keeps Status coherent with progress so a
    /// goal never shows "Completed" with 0% or a stuck "In Progress" at 100%:
    /// 100% auto-completes, and a completed goal reopened below 100% returns
    /// to In Progress. Cancelled goals are left untouched.
    /// </summary>
    public async Task<Result<PerformanceGoalDto>> UpdateProgressAsync(Guid id, int progress)
    {
        if (id == Guid.Empty) return Result<PerformanceGoalDto>.Failure("Goal ID cannot be empty");
        try
        {
            // Range is validated before the lookup, so an out-of-range value fails without loading
            // the goal.
            if (progress < 0 || progress > 100) return Result<PerformanceGoalDto>.Failure("Progress must be between 0 and 100.");
            var goal = await _goalRepository.GetDetailAsync(id);
            if (goal is null) return Result<PerformanceGoalDto>.Failure("Goal not found.");
            // Cancelled is rejected outright here, unlike the coherence helper, which would simply
            // leave the status alone.
            if (goal.Status == GoalStatus.Cancelled)
                return Result<PerformanceGoalDto>.Failure("Cannot update progress on a cancelled goal.");

            // Only Progress changes; Status is then derived, e.g. 100 makes it Completed and 40 on
            // a NotStarted goal makes it InProgress.
            goal.Progress = progress;
            ApplyProgressStatusCoherence(goal);
            await _goalRepository.UpdateAsync(goal);

            _logger.LogInformation("Performance goal {GoalId} progress updated to {Progress}%", id, progress);

            await NotifyAsync("Goal Progress Updated",
                $"Goal '{goal.Title}' progress updated to {progress}%.",
                NotificationType.PerformanceUpdate, goal.Id, "PerformanceGoal");

            var updated = await _goalRepository.GetDetailAsync(id);
            await _unitOfWork.SaveChangesAsync();
            return Result<PerformanceGoalDto>.Success(MapToDto(updated!));
        }
        catch (Exception ex) { _logger.LogError(ex, "Error updating goal progress {Id}", id); throw; }
    }

    /// <summary>
    /// Keeps progress and status from contradicting each other, auto-derived
    /// from progress alone: 100% → Completed, reopened below 100% → In Progress.
    /// Anything between is whatever the user set (so "At Risk" sticks). Cancelled
    /// is a deliberate manual choice and is never overridden.
    /// </summary>
    private static void ApplyProgressStatusCoherence(PerformanceGoal goal)
    {
        // Returning first means a cancelled goal keeps both its progress and its status untouched,
        // even outside 0–100.
        if (goal.Status == GoalStatus.Cancelled) return;
        // Clamping keeps the range when a caller has not validated; both callers shown reject
        // values outside 0–100 first.
        goal.Progress = Math.Clamp(goal.Progress, 0, 100);
        // At 100% the status is forced to Completed whatever was requested, including AtRisk.
        if (goal.Progress >= 100)
        {
            goal.Progress = 100;
            goal.Status = GoalStatus.Completed;
            return;
        }
        // Below 100%, a Completed goal reopens as InProgress; for example Completed at 60% becomes
        // InProgress at 60%.
        if (goal.Status == GoalStatus.Completed)
            goal.Status = GoalStatus.InProgress;
        // NotStarted only moves to InProgress once progress is above 0; AtRisk and InProgress are
        // kept as set, and NotStarted at 0% stays NotStarted.
        if (goal.Progress > 0 && goal.Status == GoalStatus.NotStarted)
            goal.Status = GoalStatus.InProgress;
    }

    /// <summary>
    /// Every exception from the notification service is caught and logged, so a notification
    /// problem never fails or rolls back the goal operation; no caller in this class passes userId,
    /// so it is always null.
    /// </summary>
    private async Task NotifyAsync(string title, string message, NotificationType type,
        Guid? relatedEntityId = null, string? relatedEntityType = null, Guid? userId = null)
    {
        try { await _notificationService.CreateAsync(new CreateNotificationDto(userId, title, message, type, ActionUrl: null, relatedEntityType, relatedEntityId)); }
        catch (Exception ex) { _logger.LogError(ex, "Failed to create notification: {Title}", title); }
    }

    /// <summary>
    /// Employee is dereferenced without a null check, so the goal must be loaded with its Employee;
    /// Department, Position and AssignedByEmployee may be absent and then map to null.
    /// </summary>
    private static PerformanceGoalDto MapToDto(PerformanceGoal g) => new(
        g.Id, g.EmployeeId, g.Employee.FullName, g.Employee.ProfilePictureUrl, g.Employee.Department?.Name, g.Employee.Position?.Title,
        g.Title, g.Description, g.Category, MapCategory(g.Category), g.Priority, MapPriority(g.Priority),
        g.DueDate, g.Progress, g.Status, MapStatus(g.Status), g.AssignedByEmployee?.FullName, g.CreatedAt);

    /// <summary>
    /// Lighter list projection: compared with MapToDto it omits position, description, assigner,
    /// creation date and the priority label.
    /// </summary>
    private static PerformanceGoalListDto MapToListDto(PerformanceGoal g) => new(
        g.Id, g.EmployeeId, g.Employee.FullName, g.Employee.ProfilePictureUrl, g.Employee.Department?.Name,
        g.Title, g.Category, MapCategory(g.Category), g.Priority, g.Progress, g.DueDate, g.Status, MapStatus(g.Status));

    /// <summary>
    /// Enum values not listed fall back to their ToString name instead of throwing.
    /// </summary>
    private static string MapStatus(GoalStatus s) => s switch
    {
        GoalStatus.NotStarted => "Not Started", GoalStatus.InProgress => "In Progress",
        GoalStatus.Completed => "Completed", GoalStatus.AtRisk => "At Risk", GoalStatus.Cancelled => "Cancelled", _ => s.ToString()
    };
    /// <summary>
    /// Only SoftSkills differs from the enum name here; other listed values map to their own names,
    /// and unlisted ones use ToString.
    /// </summary>
    private static string MapCategory(GoalCategory c) => c switch
    {
        GoalCategory.Technical => "Technical", GoalCategory.Leadership => "Leadership", GoalCategory.Communication => "Communication",
        GoalCategory.Teamwork => "Teamwork", GoalCategory.Innovation => "Innovation", GoalCategory.Sales => "Sales",
        GoalCategory.SoftSkills => "Soft Skills", GoalCategory.Other => "Other", _ => c.ToString()
    };
    /// <summary>
    /// Same pattern for priority: Low, Medium and High get fixed labels, and any other value falls
    /// back to ToString.
    /// </summary>
    private static string MapPriority(GoalPriority p) => p switch { GoalPriority.Low => "Low", GoalPriority.Medium => "Medium", GoalPriority.High => "High", _ => p.ToString() };
}
