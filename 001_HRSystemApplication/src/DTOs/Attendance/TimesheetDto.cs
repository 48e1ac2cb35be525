/*
 * Records that carry timesheet data: a full summary of one employee's period, a smaller list row,
 * a query with filter, paging and sort options, and requests to change a status or send a period
 * to payroll. They hold no logic, and as positional records they get member-wise equality.
 */
using System;
using System.Collections.Generic;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Attendance;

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

/// <summary>
/// Holds a subset of the TimesheetDto fields for list rows, without the period dates, approval data
/// or notes.
/// </summary>
public record TimesheetListDto(
    Guid Id,
    Guid EmployeeId,
    string EmployeeName,
    string EmployeeCode,
    string? ProfilePictureUrl,
    string? DepartmentName,
    string? PositionTitle,
    decimal TotalWorkHours,
    decimal LateHours,
    decimal LatePercentage,
    decimal OvertimeHours,
    decimal PresentDays,
    decimal AbsentDays,
    TimesheetStatus Status,
    string StatusName
);

/// <summary>
/// Every member has a default, so new TimesheetFilterDto() asks for page 1 of 20 rows, sorted by
/// EmployeeName in ascending order, with no filters.
/// </summary>
public record TimesheetFilterDto(
    string? SearchTerm = null,
    Guid? EmployeeId = null,
    Guid? DepartmentId = null,
    DateOnly? PeriodStart = null,
    DateOnly? PeriodEnd = null,
    TimesheetStatus? Status = null,
    int Page = 1,
    int PageSize = 20,
    string? SortBy = "EmployeeName",
    bool SortDescending = false
);

public record UpdateTimesheetStatusDto(
    Guid Id,
    TimesheetStatus Status,
    string? RejectionReason = null
);

/// <summary>
/// The period bounds are required, while TimesheetIds is optional and defaults to null.
/// </summary>
public record SendToPayrollDto(
    DateOnly PeriodStart,
    DateOnly PeriodEnd,
    List<Guid>? TimesheetIds = null
);
