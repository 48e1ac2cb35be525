/*
 * Records that shape a leave report: the summary totals, a per-department breakdown and the leave
 * days by type.
 */
namespace HRSystem.Application.DTOs.Leaves;

public record LeaveReportsSummaryDto(
    int TotalLeaveDays,
    string? MostUsedLeaveType,
    double MostUsedRatio,
    int UnpaidOrRejectedCount,
    IReadOnlyList<LeaveDeptBreakdownDto> ByDepartment,
    IReadOnlyList<LeaveTypeDistributionDto> Distribution
);

/// <summary>
/// One department's leave days together with a ratio.
/// </summary>
public record LeaveDeptBreakdownDto(
    string DepartmentName,
    int Days,
    double Ratio
);

public record LeaveTypeDistributionDto(
    string LeaveType,
    int Days
);
