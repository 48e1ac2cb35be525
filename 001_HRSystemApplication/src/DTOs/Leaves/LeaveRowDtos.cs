/*
 * Immutable records that carry leave data for display: per-employee balance rows, history rows
 * whose date and time arrive as a string, a search-and-paging filter for history, and a
 * month-keyed calendar.
 */
namespace HRSystem.Application.DTOs.Leaves;

using HRSystem.Domain.Enums;

public record LeaveBalanceRowDto(
    Guid   EmployeeId,
    string Name,
    string JobTitle,
    string PhotoPath,
    string Initials,
    bool   HasPhoto,
    int    TotalEntitled,
    int    Used,
    int    Remaining,
    int    CarriedOver,
    int    Unapproved);

public record LeaveHistoryRowDto(
    Guid   Id,
    string Name,
    string EmployeeCode,
    string PhotoPath,
    string Initials,
    bool   HasPhoto,
    string LeaveType,
    string Action,
    string PerformedBy,
    string DateTime);

/// <summary>
/// Every parameter has a default, so a filter built with no arguments asks for page 1 with 10 rows
/// and no search term or category.
/// </summary>
public record LeaveHistoryFilterDto(
    string?       SearchTerm = null,
    LeaveCategory? Category  = null,
    int            Page      = 1,
    int            PageSize  = 10);

public record LeaveCalendarEntryDto(
    string EmployeeName,
    string LeaveTypeKey);

public record LeaveCalendarDto(
    int                            Year,
    int                            Month,
    IReadOnlyList<LeaveCalendarDayDto> Days);
