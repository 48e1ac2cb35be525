using HRSystem.Domain.Enums;
namespace HRSystem.Application.DTOs.Performance;

/// <summary>DTO representing the performance review.</summary>
public record PerformanceReviewDto(
    Guid Id,
    Guid CycleId,
    string CycleName,
    Guid EmployeeId,
    string EmployeeName,
    string? EmployeeProfilePictureUrl,
    string? EmployeePosition,
    string? EmployeeDepartment,
    Guid? ReviewerEmployeeId,
    string? ReviewerName,
    decimal? Score,
    string? ScoreBadge,
    Domain.Enums.PerformanceReviewStatus Status,
    string? StatusDisplay,
    string? ManagerFeedback,
    string? EmployeeSelfAssessment,
    DateTime? SubmittedAt,
    DateTime? ApprovedAt,
    DateTime CreatedAt);

public record PerformanceReviewListDto(
    Guid Id,
    Guid EmployeeId,
    string EmployeeName,
    string? EmployeeProfilePictureUrl,
    string EmployeePosition,
    string EmployeeDepartment,
    string ReviewCycleName,
    decimal? Score,
    string ScoreBadge,
    PerformanceReviewStatus Status,
    string StatusDisplay);

public record PerformanceReviewSummaryDto(
    int TotalEmployees,
    int CompletedReviews,
    int InProgressReviews,
    int NotStartedReviews);

/// <summary>
/// Every member is nullable, so a request can carry any subset of fields, but an explicit null
/// Score or Status looks the same as one left out.
/// </summary>
public record UpdatePerformanceReviewDto
{
    public decimal? Score { get; init; }
    public string? ManagerFeedback { get; init; }
    public string? EmployeeSelfAssessment { get; init; }
    public PerformanceReviewStatus? Status { get; init; }
}

public record ApprovePerformanceReviewDto
{
    public string? ManagerFeedback { get; init; }
}

public record PerformanceReviewFilterDto
{
    /// <summary>
    /// Page and PageSize fall back to 1 and 20 when a request omits them.
    /// </summary>
    public int Page { get; init; } = 1;
    public int PageSize { get; init; } = 20;
    public string? SearchTerm { get; init; }
    public Guid? CycleId { get; init; }
    public Guid? DepartmentId { get; init; }
    public PerformanceReviewStatus? Status { get; init; }
    public decimal? MinScore { get; init; }
    public decimal? MaxScore { get; init; }
}
