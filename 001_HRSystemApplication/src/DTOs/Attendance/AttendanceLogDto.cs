/*
 * Carries one employee's attendance for a single date, combining employee, department and position
 * details with check-in and check-out times, status and source, each enum value paired with a
 * display name.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Attendance;

public record AttendanceLogDto(
    Guid Id,
    Guid EmployeeId,
    string EmployeeName,
    string EmployeeCode,
    string? ProfilePictureUrl,
    string? DepartmentName,
    string? PositionTitle,
    DateOnly Date,
    TimeSpan? CheckInTime,
    TimeSpan? CheckOutTime,
    double? TotalHours,
    AttendanceStatus Status,
    string StatusName,
    AttendanceLogSource Source,
    string SourceName,
    int LateMinutes,
    int EarlyDepartureMinutes,
    int OvertimeMinutes,
    bool IsLate,
    bool IsEarlyDeparture,
    bool HasOvertime,
    string? Notes,
    DateTime CreatedAt,
    DateTime? UpdatedAt);
