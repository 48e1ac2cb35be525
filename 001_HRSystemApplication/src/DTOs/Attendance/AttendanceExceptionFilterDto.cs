/*
 * Bundles optional attendance-exception filters with paging and sorting settings in one immutable
 * positional record.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Attendance;

/// <summary>
/// Omitted filters default to null, and results default to page 1 of 20 rows, sorted by "Date"
/// descending.
/// </summary>
public record AttendanceExceptionFilterDto(
    string? SearchTerm = null,
    Guid? EmployeeId = null,
    Guid? DepartmentId = null,
    DateOnly? DateFrom = null,
    DateOnly? DateTo = null,
    AttendanceExceptionType? ExceptionType = null,
    AttendanceExceptionStatus? Status = null,
    int Page = 1,
    int PageSize = 20,
    string SortBy = "Date",
    bool SortDescending = true
);
