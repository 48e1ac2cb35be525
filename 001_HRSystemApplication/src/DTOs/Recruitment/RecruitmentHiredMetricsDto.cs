namespace HRSystem.Application.DTOs.Recruitment;

/// <summary>
/// Hired / conversion metrics for the recruitment pipeline dashboard.
/// </summary>
/// <param name="TotalHiredThisMonth">Applications newly marked <c>IsHired</c> in the current calendar month (UTC, by <c>UpdatedAt</c>).</param>
/// <param name="PendingOnboarding">Hired, not converted to employee, still active in ATS.</param>
/// <param name="ConvertedToHrPercent">Rounded share of <c>IsHired</c> applications with <c>IsConvertedToEmployee</c> true.</param>
public record RecruitmentHiredMetricsDto(
    int TotalHiredThisMonth,
    int PendingOnboarding,
    int ConvertedToHrPercent);
