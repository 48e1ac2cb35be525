/*
 * Review-cycle records in three sizes: a full record with department, reviewer assignment, status,
 * display strings and review counts; a list row; and an id and name pair.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Performance;

/// <summary>
/// Review counts come from the cycle's reviews; Pending covers every status between NotStarted and
/// Completed.
/// </summary>
public record PerformanceReviewCycleDto(
    Guid Id,
    string Name,
    string? Description,
    DateOnly StartDate,
    DateOnly EndDate,
    Guid? DepartmentId,
    string? DepartmentName,
    ReviewerAssignment ReviewerAssignment,
    string ReviewerAssignmentDisplay,
    ReviewCycleStatus Status,
    string StatusDisplay,
    int TotalReviews,
    int CompletedReviews,
    int PendingReviews,
    int NotStartedReviews,
    DateTime CreatedAt);

/// <summary>
/// The list row keeps only the completed and total counts, so it can show figures such as 3 of 10
/// without the full record.
/// </summary>
public record PerformanceReviewCycleListDto(
    Guid Id,
    string Name,
    DateOnly StartDate,
    DateOnly EndDate,
    ReviewCycleStatus Status,
    string StatusDisplay,
    int CompletedReviews,
    int TotalReviews);

/// <summary>
/// Only the id and the name.
/// </summary>
public record PerformanceReviewCycleSelectDto(
    Guid Id,
    string Name);
