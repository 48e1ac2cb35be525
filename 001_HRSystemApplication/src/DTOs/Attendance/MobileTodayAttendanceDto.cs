using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Attendance;

/// <summary>
/// DTO for today's attendance card in mobile app
/// </summary>
public record MobileTodayAttendanceDto(
    MobileAttendancePunchStatus PunchStatus,
    string PunchStatusName,
    DateOnly Date,
    TimeSpan? CheckInTime,
    TimeSpan? CheckOutTime,
    string? WorkingHoursDisplay,
    double? WorkingHours,
    string? WorkingHoursTimerDisplay,
    string? BreakTimeDisplay,
    double? BreakHours,
    string? OvertimeDisplay,
    int OvertimeMinutes,
    string? PunctualityStatus,
    int LateMinutes,
    TimeSpan? ShiftStartTime,
    TimeSpan? ShiftEndTime,
    string? ShiftStartTimeDisplay,
    string? ShiftEndTimeDisplay,
    string? ShiftTimeRangeDisplay,
    string? ShiftName,
    string? LocationName,
    string? LocationAddress,
    bool LocationVerified,
    bool CanCheckIn,
    bool CanCheckOut);
