/*
 * Immutable record carrying a work shift's replacement values, identified by Id, plus an IsActive
 * flag that the create record lacks.
 */
using System;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.WorkShift;

/// <summary>
/// As in CreateWorkShiftDto, an omitted WorkingDaysMask becomes 0.
/// </summary>
public record UpdateWorkShiftDto(
    Guid Id,
    string Name,
    string Description,
    TimeSpan StartTime,
    TimeSpan EndTime,
    TimeSpan BreakDuration,
    ShiftRotationPattern? RotationPattern,
    bool IsActive,
    int GracePeriodMinutes,
    decimal? OvertimeThresholdHours,
    int WorkingDaysMask = 0);
