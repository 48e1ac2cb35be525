/*
 * Immutable records that shape the mobile home screen; the dashboard record nests a profile,
 * today's attendance, a monthly summary, upcoming events and the latest policy update.
 */
namespace HRSystem.Application.DTOs.Attendance;

using HRSystem.Domain.Enums;

/// <summary>
/// The greeting travels as a ready-made string, while position, department and picture URL may be
/// null.
/// </summary>
public record MobileHomeProfileDto(
    Guid EmployeeId,
    string FullName,
    string EmployeeCode,
    string? PositionTitle,
    string? DepartmentName,
    string? ProfilePictureUrl,
    string Greeting);

/// <summary>
/// UpcomingEvents is exposed read-only.
/// </summary>
public record MobileHomeDashboardDto(
    MobileHomeProfileDto Profile,
    MobileTodayAttendanceDto TodayAttendance,
    MobileMonthlySummaryDto MonthlySummary,
    IReadOnlyList<MobileUpcomingEventDto> UpcomingEvents,
    MobilePolicyUpdateDto LatestPolicyUpdate);
