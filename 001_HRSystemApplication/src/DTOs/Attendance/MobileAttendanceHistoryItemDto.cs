/*
 * Holds one attendance day for a mobile history list, pairing raw values with display strings.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Attendance;

/// <summary>
/// Check-in, check-out and total hours are nullable, so a day can lack them.
/// </summary>
public record MobileAttendanceHistoryItemDto(
    Guid Id,
    DateOnly Date,
    string DateDisplay,
    string MonthDayDisplay,
    TimeSpan? CheckInTime,
    TimeSpan? CheckOutTime,
    string TimeRangeDisplay,
    double? TotalHours,
    string TotalHoursDisplay,
    AttendanceStatus Status,
    string StatusName,
    string LocationLabel,
    int LateMinutes,
    int EarlyDepartureMinutes);
