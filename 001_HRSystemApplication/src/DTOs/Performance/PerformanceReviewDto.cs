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
