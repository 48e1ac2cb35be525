/*
 * Holds optional leave-request filters by search text, category, status and period, each
 * defaulting to null, with paging that defaults to page 1 of ten items.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Leaves;

public record LeaveRequestFilterDto(
    string? SearchTerm = null,
    LeaveCategory? Category = null,
    LeaveRequestStatus? Status = null,
    string? Period = null,
    int Page = 1,
    int PageSize = 10
);
