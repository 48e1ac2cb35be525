/*
 * Positional records that carry timesheet and attendance-exception totals as plain values, with
 * value-based equality and no logic of their own.
 */
namespace HRSystem.Application.DTOs.Attendance;

/// <summary>
/// Missed attendance days is a decimal, so partial days can be carried as well as whole ones.
/// </summary>
public record TimesheetSummaryDto(
    decimal TotalWorkHours,
    decimal TotalLateHours,
    decimal TotalOvertimeHours,
    decimal MissedAttendanceDays,
    int PendingApprovalCount);

public record AttendanceExceptionSummaryDto(
    int TotalExceptions,
    int TotalExceptionsChangeFromYesterday,
    int MissingOutPunchCount,
    decimal MissingOutPunchPercentage,
    int ConflictCount,
    decimal AverageResolutionTimeHours);
