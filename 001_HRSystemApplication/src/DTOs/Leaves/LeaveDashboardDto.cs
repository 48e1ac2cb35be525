namespace HRSystem.Application.DTOs.Leaves;

// DTO for Leave Dashboard Statistics
public record LeaveDashboardDto(
    int PendingCount,
    int ApprovedCount,
    int RejectedCount,
    int MonthlyTotalDays,
    IReadOnlyList<LeaveRequestListDto> LiveActivity
);
