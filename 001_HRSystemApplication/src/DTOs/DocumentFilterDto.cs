/*
 * Bundles optional document search criteria with paging and sort settings.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs;

/// <summary>
/// Defaults request page 1 of 20 items, sorted by CreatedAt descending, so newest first.
/// </summary>
public record DocumentFilterDto(
    string? SearchTerm,
    DocumentCategory? Category,
    DocumentStatus? Status,
    Guid? EmployeeId,
    string? FileExtension,
    DateTime? CreatedFrom,
    DateTime? CreatedTo,
    bool? IsActive,
    int Page = 1,
    int PageSize = 20,
    string? SortBy = "CreatedAt",
    bool SortDescending = true
);
