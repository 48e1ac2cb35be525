/*
 * Holds the criteria for one attendance-log query: optional filters plus paging and sorting
 * settings, in one immutable record.
 */
namespace HRSystem.Application.DTOs.Attendance;

using HRSystem.Domain.Enums;

/// <summary>
/// With no arguments, every filter is null and it asks for page 1 of 20 rows, sorted by "Date",
/// descending.
/// </summary>
public record AttendanceLogFilterDto(
    string? SearchTerm = null,
    Guid? EmployeeId = null,
    Guid? DepartmentId = null,
    DateOnly? DateFrom = null,
    DateOnly? DateTo = null,
    AttendanceStatus? Status = null,
    int Page = 1,
    int PageSize = 20,
    string SortBy = "Date",
    bool SortDescending = true);
