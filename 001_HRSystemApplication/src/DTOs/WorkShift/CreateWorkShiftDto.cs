/*
 * Immutable record carrying the values a caller supplies to create a work shift.
 */
using System;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.WorkShift;

/// <summary>
/// An omitted WorkingDaysMask becomes 0; RotationPattern and OvertimeThresholdHours accept null.
/// </summary>
public record CreateWorkShiftDto(
    string Name,
    string Description,
    TimeSpan StartTime,
    TimeSpan EndTime,
    TimeSpan BreakDuration,
    ShiftRotationPattern? RotationPattern,
    int GracePeriodMinutes,
    decimal? OvertimeThresholdHours,
    int WorkingDaysMask = 0);
