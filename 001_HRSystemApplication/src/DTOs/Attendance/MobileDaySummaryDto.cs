/*
 * Summarises a day's hours, breaks, overtime and lateness, each as a number plus its display text.
 */
namespace HRSystem.Application.DTOs.Attendance;

public record MobileDaySummaryDto(
    double TotalHours,
    string TotalHoursDisplay,
    double BreakHours,
    string BreakHoursDisplay,
    int OvertimeMinutes,
    string OvertimeDisplay,
    int LateMinutes,
    string LateDisplay);
