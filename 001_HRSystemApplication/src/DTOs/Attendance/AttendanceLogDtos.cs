/*
 * Attendance log records: a list row pairing times, hours and status with employee and department
 * display fields, a create shape, and an update shape keyed by the log's Id.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Attendance;

public record AttendanceLogListDto(
    Guid Id, Guid EmployeeId,
    string EmployeeName, string EmployeeCode, string? ProfilePictureUrl,
    string? DepartmentName, DateOnly Date,
    TimeSpan? CheckInTime, TimeSpan? CheckOutTime,
    double? TotalHours, AttendanceStatus Status, string StatusName);

/// <summary>
/// Omitting Status and Source yields a present, manually entered log.
/// </summary>
public record CreateAttendanceLogDto(
    Guid EmployeeId, DateOnly Date,
    TimeSpan? CheckInTime, TimeSpan? CheckOutTime,
    AttendanceStatus Status = AttendanceStatus.Present,
    AttendanceLogSource Source = AttendanceLogSource.Manual,
    string? Notes = null);

/// <summary>
/// No Source here, so updates cannot change it.
/// </summary>
public record UpdateAttendanceLogDto(
    Guid Id, Guid EmployeeId, DateOnly Date,
    TimeSpan? CheckInTime, TimeSpan? CheckOutTime,
    AttendanceStatus Status, string? Notes = null);
