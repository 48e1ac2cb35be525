/*
 * Positional record bundling one attendance exception with employee display fields and check-in,
 * check-out and source values from up to two attendance logs.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Attendance;

/// <summary>
/// ExceptionType and Status each sit beside a separate name string, which this record does not
/// derive from the enum.
/// </summary>
public record AttendanceExceptionListDto(
    Guid Id,
    Guid EmployeeId,
    string? EmployeeName,
    string? ProfilePictureUrl,
    string? DepartmentName,
    DateOnly Date,
    AttendanceExceptionType ExceptionType,
    string ExceptionTypeName,
    TimeSpan? LogCheckInTime,
    TimeSpan? LogCheckOutTime,
    string? LogSource,
    TimeSpan? SecondLogCheckInTime,
    TimeSpan? SecondLogCheckOutTime,
    string? SecondLogSource,
    AttendanceExceptionStatus Status,
    string StatusName
);
