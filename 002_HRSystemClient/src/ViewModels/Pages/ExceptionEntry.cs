using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages;

/// <summary>
/// Display row for a single attendance exception.
/// </summary>
public record ExceptionEntry(
    Guid Id,
    Guid EmployeeId,
    DateOnly RawDate,
    AttendanceExceptionType RawExceptionType,
    Guid? AttendanceLogId,
    string EmployeeName,
    string Department,
    string Initials,
    string Date,
    string DayOfWeek,
    string ExceptionType,
    string DotColor,
    string TypeColor,
    string Detail1Label,
    string Detail1Value,
    string Detail2Label,
    string Detail2Value,
    string Detail2ValueColor,
    bool IsDetail2Italic = false);
