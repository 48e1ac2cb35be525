/*
 * Holds optional leave-balance filters by search text and department, with paging that defaults to
 * page 1 of ten items.
 */
namespace HRSystem.Application.DTOs.Leaves;

public record LeaveBalanceFilterDto(
    string? SearchTerm = null,
    Guid? DepartmentId = null,
    int Page = 1,
    int PageSize = 10
);
