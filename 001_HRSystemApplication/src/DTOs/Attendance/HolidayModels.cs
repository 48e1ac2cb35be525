/*
 * Immutable positional records that carry attendance data per employee: one sums up a period, the
 * other describes a single day.
 */
namespace HRSystem.Application.DTOs.Attendance
{
    /// <summary>
    /// Most day counts are decimal but LateDays is int, so only late days must be whole numbers;
    /// PendingDays and UnpaidLeaveDays default to zero when omitted.
    /// </summary>
    public record EmployeeAttendanceSummaryDto(
        Guid EmployeeId,
        string EmployeeName,
        string EmployeeCode,
        string? ProfilePictureUrl,
        string DepartmentName,
        string PositionTitle,
        decimal TotalHoursInPeriod,
        TimeSpan? AverageCheckIn,
        decimal PresentDays,
        decimal AbsentDays,
        int LateDays,
        decimal LeaveDays,
        decimal PendingDays = 0,
        decimal UnpaidLeaveDays = 0);

    /// <summary>
    /// LogStatus, the check-in and check-out times and the hour totals are nullable; the trailing
    /// flags default to false and ShiftSpanHours defaults to null.
    /// </summary>
    public record EmployeeAttendanceDayDto(
        DateOnly Date,
        string DayKind,
        string StatusName,
        HRSystem.Domain.Enums.AttendanceStatus? LogStatus,
        TimeSpan? CheckInTime,
        TimeSpan? CheckOutTime,
        double? TotalHours,
        bool IsAbsent,
        bool IsLate,
        bool IsWeekend,
        bool IsHoliday,
        bool IsFuture,
        bool IsPending = false,
        bool IsNotEmployed = false,
        double? ShiftSpanHours = null);
}
