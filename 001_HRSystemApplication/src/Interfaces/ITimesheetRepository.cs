using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

public interface ITimesheetRepository : IRepository<Timesheet>
{
    Task<PagedResult<Timesheet>> GetPagedAsync(TimesheetFilterDto filter);
    Task<Timesheet?> GetByEmployeeAndPeriodAsync(Guid employeeId, DateOnly periodStart, DateOnly periodEnd);
    /// <summary>
    /// excludeId, when given, leaves that timesheet out of the duplicate-period check.
    /// </summary>
    Task<bool> ExistsForEmployeePeriodAsync(
        Guid employeeId,
        DateOnly periodStart,
        DateOnly periodEnd,
        Guid? excludeId = null);
    Task<List<Timesheet>> GetByPeriodAsync(DateOnly periodStart, DateOnly periodEnd);
    Task<List<Timesheet>> GetByStatusAsync(TimesheetStatus status);
    Task<Dictionary<TimesheetStatus, int>> GetCountByStatusAsync(DateOnly periodStart, DateOnly periodEnd);
    /// <summary>
    /// PendingApprovalCount is a count; the other four totals are decimal amounts.
    /// </summary>
    Task<(decimal TotalWorkHours, decimal TotalLateHours, decimal TotalOvertimeHours, decimal TotalAbsentDays, int PendingApprovalCount)>
        GetPeriodSummaryAsync(DateOnly periodStart, DateOnly periodEnd);
    /// <summary>
    /// Applies one status to every id in the list; userId travels with the change.
    /// </summary>
    Task BulkUpdateStatusAsync(List<Guid> ids, TimesheetStatus status, Guid userId);

    /// <summary>
    /// Intersects the given timesheet ids with those in <see cref="TimesheetStatus.Approved"/>
    /// whose monthly period exactly matches <paramref name="periodStart"/> and <paramref name="periodEnd"/>.
    /// </summary>
    Task<List<Guid>> GetApprovedTimesheetIdsAsync(
        DateOnly periodStart,
        DateOnly periodEnd,
        IReadOnlyList<Guid> restrictToIds);

    /// <summary>
    /// Marks rows that are still Approved in the given ids as transferred to payroll. Rows that are no
    /// longer Approved (for example already transferred by a concurrent request) are not updated.
    /// </summary>
    Task<int> MarkApprovedTimesheetsSentToPayrollAsync(
        IReadOnlyList<Guid> timesheetIds,
        DateTime sentAtUtc);

    /// <summary>Rows sent to payroll whose period starts inside the given calendar month.</summary>
    Task<List<Timesheet>> GetSentToPayrollForCalendarMonthAsync(int year, int month);

    /// <summary>Rows sent to payroll whose period start and end exactly match the given dates.</summary>
    Task<List<Timesheet>> GetSentToPayrollForExactPeriodAsync(DateOnly periodStart, DateOnly periodEnd);

    /// <summary>
    /// Both counts use the same period, so callers can compare approved and non-approved rows for
    /// it.
    /// </summary>
    Task<int> CountApprovedForPeriodAsync(DateOnly periodStart, DateOnly periodEnd);

    Task<int> CountNonApprovedForPeriodAsync(DateOnly periodStart, DateOnly periodEnd);

    /// <summary>Sent-to-payroll rows linked to this payroll period by calendar month and/or exact period.</summary>
    Task<List<Timesheet>> GetSentToPayrollForPayrollProcessingAsync(
        int periodYear,
        int periodMonth,
        DateOnly resolvedPeriodStart,
        DateOnly resolvedPeriodEnd,
        DateOnly? runPeriodStart,
        DateOnly? runPeriodEnd);
}
