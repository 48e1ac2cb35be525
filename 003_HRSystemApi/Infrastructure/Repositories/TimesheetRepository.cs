/*
 * Queries timesheets, both per employee and period and for a whole period. It also handles
 * approval and the hand-off to payroll. Detailed reads are no-tracking and load the employee,
 * department and position. ExactPeriod matches both period ends exactly and is tracked. Summaries
 * and counts use periods that fall inside the range. Approved timesheets are found by id and then
 * moved to SentToPayroll in one bulk UPDATE. Payroll reads then pick up SentToPayroll rows by
 * calendar month or by exact period.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Period timesheets and their hand-off to payroll; lists come with the employee, its department and position.
/// </summary>
public class TimesheetRepository : Repository<Timesheet>, ITimesheetRepository
{
    public TimesheetRepository(TenantDbContext context) : base(context) { }

    /// <summary>
    /// No-tracking, so these results are for display and cannot be saved back.
    /// </summary>
    private IQueryable<Timesheet> Detailed => Set.AsNoTracking()
        .Include(t => t.Employee).ThenInclude(e => e!.Department)
        .Include(t => t.Employee).ThenInclude(e => e!.Position);

    /// <summary>
    /// Both period ends must match exactly, so an overlapping but different period does not match.
    /// This query is tracked.
    /// </summary>
    private IQueryable<Timesheet> ExactPeriod(DateOnly periodStart, DateOnly periodEnd) =>
        Set.Where(t => t.PeriodStart == periodStart && t.PeriodEnd == periodEnd);

    public async Task<PagedResult<Timesheet>> GetPagedAsync(TimesheetFilterDto filter)
    {
        // The search term is applied first; the optional filters below then narrow the result
        // further.
        var query = Detailed.WhereEmployeeMatches(t => t.Employee, filter.SearchTerm);
        if (filter.EmployeeId.HasValue)
            query = query.Where(t => t.EmployeeId == filter.EmployeeId.Value);
        if (filter.DepartmentId.HasValue)
            query = query.Where(t => t.Employee!.DepartmentId == filter.DepartmentId.Value);
        // PeriodStart and PeriodEnd keep timesheets whose whole period lies inside the given
        // bounds.
        if (filter.PeriodStart.HasValue)
            query = query.Where(t => t.PeriodStart >= filter.PeriodStart.Value);
        if (filter.PeriodEnd.HasValue)
            query = query.Where(t => t.PeriodEnd <= filter.PeriodEnd.Value);
        if (filter.Status.HasValue)
            query = query.Where(t => t.Status == filter.Status.Value);

        // Sort puts the rows in order before ToPagedResultAsync takes the page.
        return await Sort(query, filter.SortBy, filter.SortDescending).ToPagedResultAsync(filter.Page, filter.PageSize);
    }

    /// <summary>
    /// Tracked, so the caller can change the timesheet and save it.
    /// </summary>
    public Task<Timesheet?> GetByEmployeeAndPeriodAsync(Guid employeeId, DateOnly periodStart, DateOnly periodEnd) =>
        ExactPeriod(periodStart, periodEnd).FirstOrDefaultAsync(t => t.EmployeeId == employeeId);

    /// <summary>
    /// excludeId lets an update skip its own timesheet when checking for a duplicate.
    /// </summary>
    public Task<bool> ExistsForEmployeePeriodAsync(Guid employeeId, DateOnly periodStart, DateOnly periodEnd, Guid? excludeId = null) =>
        ExactPeriod(periodStart, periodEnd).AnyAsync(t => t.EmployeeId == employeeId && (excludeId == null || t.Id != excludeId));

    public Task<List<Timesheet>> GetByPeriodAsync(DateOnly periodStart, DateOnly periodEnd) =>
        Detailed.Where(t => t.PeriodStart == periodStart && t.PeriodEnd == periodEnd)
            .OrderBy(t => t.Employee!.FirstName).ThenBy(t => t.Employee!.LastName)
            .ToListAsync();

    public Task<List<Timesheet>> GetByStatusAsync(TimesheetStatus status) =>
        Detailed.Where(t => t.Status == status)
            .OrderByDescending(t => t.PeriodStart).ThenBy(t => t.Employee!.FirstName).ThenBy(t => t.Employee!.LastName)
            .ToListAsync();

    /// <summary>
    /// Counts timesheets whose period lies inside the range. A status with no timesheets has no key
    /// in the dictionary.
    /// </summary>
    public Task<Dictionary<TimesheetStatus, int>> GetCountByStatusAsync(DateOnly periodStart, DateOnly periodEnd) =>
        Set.Where(t => t.PeriodStart >= periodStart && t.PeriodEnd <= periodEnd)
            .GroupBy(t => t.Status)
            .Select(g => new { Status = g.Key, Count = g.Count() })
            .ToDictionaryAsync(x => x.Status, x => x.Count);

    public async Task<(decimal TotalWorkHours, decimal TotalLateHours, decimal TotalOvertimeHours, decimal TotalAbsentDays, int PendingApprovalCount)>
        GetPeriodSummaryAsync(DateOnly periodStart, DateOnly periodEnd)
    {
        // Grouping on a constant yields one group, so every total comes from one query. With no
        // rows there is no group and the result is null.
        var totals = await Set
            .Where(t => t.PeriodStart >= periodStart && t.PeriodEnd <= periodEnd)
            .GroupBy(_ => 1)
            .Select(g => new
            {
                WorkHours = g.Sum(t => t.TotalWorkHours),
                LateHours = g.Sum(t => t.LateHours),
                OvertimeHours = g.Sum(t => t.OvertimeHours),
                AbsentDays = g.Sum(t => t.AbsentDays),
                PendingApproval = g.Count(t => t.Status == TimesheetStatus.Submitted),
            })
            .FirstOrDefaultAsync();
        // No timesheets in range gives zeros instead of null.
        return totals is null
            ? (0m, 0m, 0m, 0m, 0)
            : (totals.WorkHours, totals.LateHours, totals.OvertimeHours, totals.AbsentDays, totals.PendingApproval);
    }

    /// <summary>
    /// Loads the listed timesheets as tracked entities and saves them together. Ids not found are
    /// skipped.
    /// </summary>
    public async Task BulkUpdateStatusAsync(List<Guid> ids, TimesheetStatus status, Guid userId)
    {
        var timesheets = await Set.Where(t => ids.Contains(t.Id)).ToListAsync();
        var now = DateTime.UtcNow;
        foreach (var timesheet in timesheets)
        {
            timesheet.Status = status;
            timesheet.UpdatedAt = now;
            // Approved records the approver and time. SentToPayroll records the hand-off time. Any
            // other status changes only Status and UpdatedAt and leaves the earlier approval
            // fields as they are.
            if (status == TimesheetStatus.Approved)
            {
                timesheet.ApprovedByUserId = userId;
                timesheet.ApprovedAt = now;
            }
            else if (status == TimesheetStatus.SentToPayroll)
            {
                timesheet.SentToPayrollAt = now;
            }
        }
        await Context.SaveChangesAsync();
    }

    public Task<List<Guid>> GetApprovedTimesheetIdsAsync(DateOnly periodStart, DateOnly periodEnd, IReadOnlyList<Guid> restrictToIds)
    {
        var query = ExactPeriod(periodStart, periodEnd).Where(t => t.Status == TimesheetStatus.Approved);
        // A null or empty restrictToIds means every approved timesheet for the period.
        if (restrictToIds is { Count: > 0 })
            query = query.Where(t => restrictToIds.Contains(t.Id));
        return query.Select(t => t.Id).ToListAsync();
    }

    /// <summary>
    /// Only rows still Approved are moved, in one UPDATE that bypasses the change tracker. The
    /// returned count can be below the number of ids when some have already changed status.
    /// </summary>
    public Task<int> MarkApprovedTimesheetsSentToPayrollAsync(IReadOnlyList<Guid> timesheetIds, DateTime sentAtUtc) =>
        Set.Where(t => timesheetIds.Contains(t.Id) && t.Status == TimesheetStatus.Approved)
            .ExecuteUpdateAsync(s => s
                .SetProperty(t => t.Status, TimesheetStatus.SentToPayroll)
                .SetProperty(t => t.SentToPayrollAt, sentAtUtc)
                .SetProperty(t => t.UpdatedAt, sentAtUtc));

    public Task<List<Timesheet>> GetSentToPayrollForCalendarMonthAsync(int year, int month)
    {
        // Matches by start date only. For example, month 12 gives the range 1 December up to, but
        // not including, 1 January of the next year.
        var monthStart = new DateOnly(year, month, 1);
        var nextMonth = monthStart.AddMonths(1);
        return Set.AsNoTracking()
            .Where(t => t.Status == TimesheetStatus.SentToPayroll && t.PeriodStart >= monthStart && t.PeriodStart < nextMonth)
            .ToListAsync();
    }

    public Task<List<Timesheet>> GetSentToPayrollForExactPeriodAsync(DateOnly periodStart, DateOnly periodEnd) =>
        ExactPeriod(periodStart, periodEnd).AsNoTracking()
            .Where(t => t.Status == TimesheetStatus.SentToPayroll)
            .ToListAsync();

    public Task<int> CountApprovedForPeriodAsync(DateOnly periodStart, DateOnly periodEnd) =>
        ExactPeriod(periodStart, periodEnd).CountAsync(t => t.Status == TimesheetStatus.Approved);

    /// <summary>
    /// Counts the three statuses listed here. SentToPayroll and any other status count in neither
    /// this nor the approved count.
    /// </summary>
    public Task<int> CountNonApprovedForPeriodAsync(DateOnly periodStart, DateOnly periodEnd) =>
        ExactPeriod(periodStart, periodEnd).CountAsync(t =>
            t.Status == TimesheetStatus.Draft || t.Status == TimesheetStatus.Submitted || t.Status == TimesheetStatus.Rejected);

    /// <summary>
    /// A SentToPayroll timesheet is picked if it starts in the calendar month, matches the resolved
    /// period exactly, or matches the run period exactly. The results are sorted by employee, then
    /// period start.
    /// </summary>
    public Task<List<Timesheet>> GetSentToPayrollForPayrollProcessingAsync(
        int periodYear,
        int periodMonth,
        DateOnly resolvedPeriodStart,
        DateOnly resolvedPeriodEnd,
        DateOnly? runPeriodStart,
        DateOnly? runPeriodEnd)
    {
        var monthStart = new DateOnly(periodYear, periodMonth, 1);
        var nextMonth = monthStart.AddMonths(1);
        // The run period is used only when both of its ends are given.
        var hasRunPeriod = runPeriodStart.HasValue && runPeriodEnd.HasValue;
        return Set.AsNoTracking()
            .Where(t => t.Status == TimesheetStatus.SentToPayroll
                        && ((t.PeriodStart >= monthStart && t.PeriodStart < nextMonth)
                            || (t.PeriodStart == resolvedPeriodStart && t.PeriodEnd == resolvedPeriodEnd)
                            || (hasRunPeriod && t.PeriodStart == runPeriodStart && t.PeriodEnd == runPeriodEnd)))
            .OrderBy(t => t.EmployeeId).ThenBy(t => t.PeriodStart)
            .ToListAsync();
    }

    /// <summary>
    /// The sort name ignores case. A null or unknown name falls back to first name, last name and
    /// period start, with Id as the final tiebreak so paging is stable.
    /// </summary>
    private static IQueryable<Timesheet> Sort(IQueryable<Timesheet> query, string? sortBy, bool descending) =>
        sortBy?.ToLowerInvariant() switch
        {
            "periodstart" or "period" => descending
                ? query.OrderByDescending(t => t.PeriodStart).ThenBy(t => t.Employee!.FirstName)
                : query.OrderBy(t => t.PeriodStart).ThenBy(t => t.Employee!.FirstName),
            "employeecode" => descending
                ? query.OrderByDescending(t => t.Employee!.EmployeeCode)
                : query.OrderBy(t => t.Employee!.EmployeeCode),
            "status" => descending
                ? query.OrderByDescending(t => t.Status).ThenBy(t => t.Employee!.FirstName)
                : query.OrderBy(t => t.Status).ThenBy(t => t.Employee!.FirstName),
            "totalworkhours" => descending
                ? query.OrderByDescending(t => t.TotalWorkHours)
                : query.OrderBy(t => t.TotalWorkHours),
            "overtimehours" => descending
                ? query.OrderByDescending(t => t.OvertimeHours)
                : query.OrderBy(t => t.OvertimeHours),
            "latehours" => descending
                ? query.OrderByDescending(t => t.LateHours)
                : query.OrderBy(t => t.LateHours),
            _ => descending
                ? query.OrderByDescending(t => t.Employee!.FirstName).ThenByDescending(t => t.Employee!.LastName).ThenByDescending(t => t.PeriodStart).ThenBy(t => t.Id)
                : query.OrderBy(t => t.Employee!.FirstName).ThenBy(t => t.Employee!.LastName).ThenBy(t => t.PeriodStart).ThenBy(t => t.Id),
        };

}
