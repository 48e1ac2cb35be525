/*
 * Bundles optional employee filters with paging and sorting defaults: page 1, 20 per page,
 * ascending by FullName.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs;

public record EmployeeFilterDto(
    string? SearchTerm,
    Guid? DepartmentId,
    Guid? PositionId,
    EmploymentStatus? EmploymentStatus,
    EmploymentType? EmploymentType,
    DateOnly? HireDateFrom,
    DateOnly? HireDateTo,
    bool? IsActive,
    int Page     = 1,
    int PageSize = 20,
    string SortBy    = "FullName",
    bool SortDescending = false
);
