/*
 * Carries one employee's attendance exception for a date as an immutable record, pairing each enum
 * with a display name and optionally embedding check-in and check-out details from up to two
 * attendance logs.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Attendance;

/// <summary>
/// Every log and resolution field is nullable, so a record can reference one log, two logs or none.
/// </summary>
public record AttendanceExceptionDto(
    Guid Id,
    Guid EmployeeId,
    string EmployeeName,
    string EmployeeCode,
    string? ProfilePictureUrl,
    string? DepartmentName,
    string? PositionTitle,
    DateOnly Date,
    AttendanceExceptionType ExceptionType,
    string ExceptionTypeName,
    Guid? AttendanceLogId,
    TimeSpan? LogCheckInTime,
    TimeSpan? LogCheckOutTime,
    string? LogSource,
    Guid? SecondAttendanceLogId,
    TimeSpan? SecondLogCheckInTime,
    TimeSpan? SecondLogCheckOutTime,
    string? SecondLogSource,
    AttendanceExceptionStatus Status,
    string StatusName,
    string? Notes,
    Guid? ResolvedByUserId,
    DateTime? ResolvedAt,
    DateTime CreatedAt,
    DateTime? UpdatedAt
);
