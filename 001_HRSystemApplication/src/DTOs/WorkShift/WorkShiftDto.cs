using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.WorkShift;

/// <summary>
/// DTO for WorkShift response
/// </summary>
public record WorkShiftDto(
    Guid Id,
    string Name,
    string? Description,
    TimeSpan StartTime,
    TimeSpan EndTime,
    TimeSpan BreakDuration,
    decimal ExpectedWorkHours,
    ShiftRotationPattern? RotationPattern,
    bool IsActive,
    int GracePeriodMinutes,
    decimal? OvertimeThresholdHours,
    int WorkingDaysMask,
    int EmployeeCount,
    DateTime CreatedAt);
