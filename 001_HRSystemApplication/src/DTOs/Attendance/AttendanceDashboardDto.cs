/*
 * Records carrying attendance counts for a dashboard: today's totals by status and per-day counts.
 */
namespace HRSystem.Application.DTOs.Attendance;

/// <summary>
/// Element of WeeklyOverview: counts for one date.
/// </summary>
public record AttendanceOverviewDayDto(
    DateOnly Date,
    string DayName,
    int PresentCount,
    int AbsentCount,
    int LateCount,
    int OnLeaveCount
);

public record AttendanceDashboardDto(
    int TotalEmployees,
    int PresentToday,
    int LateToday,
    int OnLeaveToday,
    int AbsentToday,
    List<AttendanceOverviewDayDto> WeeklyOverview
);
