namespace HRSystem.Application.DTOs.Performance;

using HRSystem.Domain.Enums;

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
