/*
 * Positional record holding the input for creating an attendance exception; only employee, date
 * and exception type are required.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Attendance;

/// <summary>
/// Log identifiers, times, sources and notes default to null, so callers can omit any of them or
/// pass them by name.
/// </summary>
public record CreateAttendanceExceptionDto(
    Guid EmployeeId,
    DateOnly Date,
    AttendanceExceptionType ExceptionType,
    Guid? AttendanceLogId = null,
    TimeSpan? LogCheckInTime = null,
    TimeSpan? LogCheckOutTime = null,
    string? LogSource = null,
    Guid? SecondAttendanceLogId = null,
    TimeSpan? SecondLogCheckInTime = null,
    TimeSpan? SecondLogCheckOutTime = null,
    string? SecondLogSource = null,
    string? Notes = null
);
