/*
 * Paging and filter criteria for payroll run lines; when no arguments are given, it asks for page
 * 1 of 20 rows with no search, department or status filter.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Payroll;

public record PayrollRunLinesFilterDto(
    int Page = 1,
    int PageSize = 20,
    string? Search = null,
    Guid? DepartmentId = null,
    PayrollEntryStatus? Status = null
);
