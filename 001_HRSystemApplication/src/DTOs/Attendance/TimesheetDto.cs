using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Attendance;

/// <summary>
/// Callers build this record by argument order, and many decimal parameters sit side by side, so
/// reordering them still compiles but silently swaps values. Most day counts are decimal, so
/// fractional days fit.
/// </summary>
public record TimesheetDto(
    Guid Id,
    Guid EmployeeId,
    string EmployeeName,
    string EmployeeCode,
    string? ProfilePictureUrl,
    string? DepartmentName,
    string? PositionTitle,
    DateOnly PeriodStart,
    DateOnly PeriodEnd,
    decimal TotalWorkHours,
    decimal LateHours,
    decimal OvertimeHours,
    decimal PresentDays,
    decimal AbsentDays,
    decimal LeaveDays,
    int HolidayDays,
    decimal PendingDays,
    decimal EarlyDepartureHours,
    int MissingCheckoutDays,
    decimal UnpaidLeaveDays,
    decimal AttendancePercentage,
    decimal LatePercentage,
    TimesheetStatus Status,
    string StatusName,
    Guid? ApprovedByUserId,
    DateTime? ApprovedAt,
    string? RejectionReason,
    DateTime? SentToPayrollAt,
    string? Notes,
    DateTime CreatedAt,
    DateTime? UpdatedAt);
