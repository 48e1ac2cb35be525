/*
 * Carries optional search, category and status filters with paging and sort settings for policy
 * listings.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs;

public record PolicyFilterDto(
    string? SearchTerm,
    string? Category,
    PolicyStatus? Status,
    int Page = 1,
    int PageSize = 20,
    string SortBy = "SortOrder",
    bool SortDescending = false
);
