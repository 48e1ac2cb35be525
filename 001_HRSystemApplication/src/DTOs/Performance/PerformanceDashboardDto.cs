using HRSystem.Domain.Enums;
namespace HRSystem.Application.DTOs.Performance;

/// <summary>
/// Administrative performance dashboard containing analytics and widgets
/// </summary>
public record PerformanceDashboardDto(
    /// <summary>
    /// Total number of appraisals
    /// </summary>
    int TotalAppraisals,

    /// <summary>
    /// Percentage of completed appraisals
    /// </summary>
    decimal CompletionPercentage,

    /// <summary>
    /// Overall average score
    /// </summary>
    decimal AverageScore,

    /// <summary>
    /// Count of appraisals expiring soon
    /// </summary>
    int ExpiringSoonCount,

    /// <summary>
    /// Count of appraisals pending review
    /// </summary>
    int PendingReviewsCount,

    /// <summary>
    /// Profile avatars of reviewers with pending reviews
    /// </summary>
    List<PendingReviewerAvatarDto> PendingReviewerAvatars,

    /// <summary>
    /// Top performing employee
    /// </summary>
    TopPerformerDto? TopPerformer,

    /// <summary>
    /// Historical trend data for performance charts
    /// </summary>
    List<PerformanceTrendDto> PerformanceTrends,

    /// <summary>
    /// Department health metrics
    /// </summary>
    List<DepartmentHealthDto> DepartmentHealth,

    /// <summary>
    /// List of recent appraisals for quick overview
    /// </summary>
    List<RecentAppraisalDto> RecentAppraisals
);

public record DepartmentHealthDto(
    Guid DepartmentId,
    string DepartmentName,
    decimal AverageScore,
    decimal CompletionPercentage,
    int CompletedCount,
    int TotalCount,
    int EmployeeCount
);
public record RecentAppraisalDto(
    Guid EmployeeId,
    string EmployeeName,
    string? EmployeeProfilePictureUrl,
    string EmployeeDepartment,
    decimal? Score,
    PerformanceReviewStatus Status,
    string StatusDisplay
);

public record PerformanceDashboardFilterDto
{
    public Guid? CycleId { get; init; }
    /// <summary>
    /// Defaults to "Quarterly" only when the property is omitted; an explicitly supplied null still
    /// replaces it.
    /// </summary>
    public string? PeriodType { get; init; } = "Quarterly"; 
}
