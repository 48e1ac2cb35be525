/*
 * Provides create, read, update and delete operations for work shifts, returning Result objects
 * rather than throwing on invalid input. Each public method first runs cheap argument checks, then
 * calls the repository, then commits through the unit of work with a single SaveChangesAsync call.
 * Create, update and delete also post a system-alert notification before that commit. Unexpected
 * exceptions are logged and rethrown, while notification failures are logged and swallowed so they
 * never stop the commit. Entities are turned into WorkShiftDto by one shared mapper.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Notification;
using HRSystem.Application.DTOs.WorkShift;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

public class WorkShiftService : IWorkShiftService
{
    private readonly IWorkShiftRepository _workShiftRepository;
    private readonly INotificationService _notificationService;
    private readonly ILogger<WorkShiftService> _logger;
    private readonly IUnitOfWork _unitOfWork;

    public WorkShiftService(
        IWorkShiftRepository workShiftRepository,
        INotificationService notificationService,
        ILogger<WorkShiftService> logger,
        IUnitOfWork unitOfWork)
    {
        _workShiftRepository = workShiftRepository;
        _notificationService = notificationService;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Repository and commit errors are not turned into a Failure result; they are logged with
    /// context and rethrown with their original stack.
    /// </summary>
    public async Task<Result<List<WorkShiftDto>>> GetAllAsync()
    {
        try
        {
            var shifts = await _workShiftRepository.GetAllAsync();
            await _unitOfWork.SaveChangesAsync();
            return Result<List<WorkShiftDto>>.Success(shifts.Select(MapToDto).ToList());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting work shifts");
            throw;
        }
    }

    public async Task<Result<List<WorkShiftDto>>> GetActiveAsync()
    {
        try
        {
            // The employee count in each DTO comes from the shift's Employees collection, so it is
            // only non-zero when the repository loads that collection.
            var shifts = await _workShiftRepository.GetActiveWithEmployeeCountAsync();
            await _unitOfWork.SaveChangesAsync();
            return Result<List<WorkShiftDto>>.Success(shifts.Select(MapToDto).ToList());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting active work shifts");
            throw;
        }
    }

    public async Task<Result<WorkShiftDto>> GetByIdAsync(Guid id)
    {
        // An empty Guid fails fast here, without touching the repository.
        if (id == Guid.Empty)
            return Result<WorkShiftDto>.Failure("Shift ID cannot be empty");

        try
        {
            var shift = await _workShiftRepository.GetByIdAsync(id);
            // A missing shift returns a Failure before SaveChangesAsync is reached, so nothing is
            // committed on this path.
            if (shift == null)
                return Result<WorkShiftDto>.Failure($"Shift '{id}' not found");

            await _unitOfWork.SaveChangesAsync();
            return Result<WorkShiftDto>.Success(MapToDto(shift));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting work shift {Id}", id);
            throw;
        }
    }

    public async Task<Result<WorkShiftDto>> CreateAsync(CreateWorkShiftDto dto)
    {
        if (string.IsNullOrWhiteSpace(dto.Name))
            return Result<WorkShiftDto>.Failure("Shift name is required");

        // Only identical start and end times are rejected. An end earlier than the start, such as
        // 22:00 to 06:00, passes this check.
        if (dto.EndTime == dto.StartTime)
            return Result<WorkShiftDto>.Failure("End time must differ from start time");

        // A grace period of zero is allowed; only negative values fail.
        if (dto.GracePeriodMinutes < 0)
            return Result<WorkShiftDto>.Failure("Grace period minutes cannot be negative");

        // A null overtime threshold skips this check entirely and is stored as null.
        if (dto.OvertimeThresholdHours.HasValue && dto.OvertimeThresholdHours.Value < 0)
            return Result<WorkShiftDto>.Failure("Overtime threshold hours cannot be negative");

        try
        {
            // New shifts always start active, whatever the caller intends, and can be deactivated
            // later through UpdateAsync.
            var shift = new Domain.Entities.WorkShift
            {
                Name = dto.Name,
                Description = dto.Description,
                StartTime = dto.StartTime,
                EndTime = dto.EndTime,
                BreakDuration = dto.BreakDuration,
                RotationPattern = dto.RotationPattern,
                GracePeriodMinutes = dto.GracePeriodMinutes,
                OvertimeThresholdHours = dto.OvertimeThresholdHours,
                WorkingDaysMask = dto.WorkingDaysMask,
                IsActive = true
            };

            await _workShiftRepository.AddAsync(shift);

            // The notification is built after AddAsync and links back to the new shift through its
            // Id and the "WorkShift" entity type.
            await NotifyAsync(
                "Work Shift Created",
                $"Work shift '{shift.Name}' has been created.",
                NotificationType.SystemAlert,
                relatedEntityId: shift.Id,
                relatedEntityType: "WorkShift");

            // Runs after the notification call, so the new shift and the notification are saved
            // together when both succeed.
            await _unitOfWork.SaveChangesAsync();

            return Result<WorkShiftDto>.Success(MapToDto(shift));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating work shift");
            throw;
        }
    }

    public async Task<Result<WorkShiftDto>> UpdateAsync(UpdateWorkShiftDto dto)
    {
        if (dto.Id == Guid.Empty)
            return Result<WorkShiftDto>.Failure("Shift ID cannot be empty");

        if (string.IsNullOrWhiteSpace(dto.Name))
            return Result<WorkShiftDto>.Failure("Shift name is required");

        if (dto.EndTime == dto.StartTime)
            return Result<WorkShiftDto>.Failure("End time must differ from start time");

        if (dto.GracePeriodMinutes < 0)
            return Result<WorkShiftDto>.Failure("Grace period minutes cannot be negative");

        if (dto.OvertimeThresholdHours.HasValue && dto.OvertimeThresholdHours.Value < 0)
            return Result<WorkShiftDto>.Failure("Overtime threshold hours cannot be negative");

        try
        {
            // All field validation has already passed here, so an invalid request never causes a
            // database lookup.
            var shift = await _workShiftRepository.GetByIdAsync(dto.Id);
            if (shift == null)
                return Result<WorkShiftDto>.Failure($"Shift '{dto.Id}' not found");

            shift.Name = dto.Name;
            shift.Description = dto.Description;
            shift.StartTime = dto.StartTime;
            shift.EndTime = dto.EndTime;
            shift.BreakDuration = dto.BreakDuration;
            shift.RotationPattern = dto.RotationPattern;
            // Unlike CreateAsync, the active flag comes from the request, so an update can
            // deactivate a shift or reactivate it.
            shift.IsActive = dto.IsActive;
            shift.GracePeriodMinutes = dto.GracePeriodMinutes;
            shift.OvertimeThresholdHours = dto.OvertimeThresholdHours;
            shift.WorkingDaysMask = dto.WorkingDaysMask;

            await _workShiftRepository.UpdateAsync(shift);

            await NotifyAsync(
                "Work Shift Updated",
                $"Work shift '{shift.Name}' has been updated.",
                NotificationType.SystemAlert,
                relatedEntityId: shift.Id,
                relatedEntityType: "WorkShift");

            await _unitOfWork.SaveChangesAsync();
            return Result<WorkShiftDto>.Success(MapToDto(shift));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating work shift {Id}", dto.Id);
            throw;
        }
    }

    public async Task<Result<bool>> DeleteAsync(Guid id)
    {
        if (id == Guid.Empty)
            return Result<bool>.Failure("Shift ID cannot be empty");

        try
        {
            var shift = await _workShiftRepository.GetByIdAsync(id);
            if (shift == null)
                return Result<bool>.Failure($"Shift '{id}' not found");

            // Deletion is refused while employees are still assigned, which keeps assignments from
            // pointing at a removed shift.
            var hasEmployees = await _workShiftRepository.HasEmployeesAsync(id);
            if (hasEmployees)
                return Result<bool>.Failure(
                    "Cannot delete shift with assigned employees. Please reassign them first.");

            await _workShiftRepository.DeleteAsync(id);

            // Unlike create and update, no related entity id or type is passed, since the shift is
            // being removed. The name was read before DeleteAsync so it can still be used in the
            // message.
            await NotifyAsync(
                "Work Shift Deleted",
                $"Work shift '{shift.Name}' has been deleted.",
                NotificationType.SystemAlert);

            await _unitOfWork.SaveChangesAsync();

            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting work shift {Id}", id);
            throw;
        }
    }

    /// <summary>
    /// Any exception from the notification service is logged and swallowed, so callers continue to
    /// SaveChangesAsync either way. No caller in this class passes userId, so it is always null,
    /// and the fifth constructor argument is always null.
    /// </summary>
    private async Task NotifyAsync(
        string title,
        string message,
        NotificationType type,
        Guid? relatedEntityId = null,
        string? relatedEntityType = null,
        Guid? userId = null)
    {
        try
        {
            await _notificationService.CreateAsync(new CreateNotificationDto(
                userId,
                title,
                message,
                type,
                null,
                relatedEntityType,
                relatedEntityId));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to create notification: {Title}", title);
        }
    }

    /// <summary>
    /// A null Employees collection maps to a count of 0. ExpectedWorkHours is read from the entity
    /// rather than computed here.
    /// </summary>
    private static WorkShiftDto MapToDto(Domain.Entities.WorkShift s) => new(
        s.Id, s.Name, s.Description, s.StartTime, s.EndTime,
        s.BreakDuration, s.ExpectedWorkHours, s.RotationPattern,
        s.IsActive, s.GracePeriodMinutes, s.OvertimeThresholdHours,
        s.WorkingDaysMask,
        s.Employees?.Count ?? 0,
        s.CreatedAt);
}
