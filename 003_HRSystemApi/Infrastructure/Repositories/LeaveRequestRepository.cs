/*
 * Queries leave requests for paged lists, history, calendars, dashboards and per-employee checks.
 * Detail reads load the employee with department and position plus the reviewing user, and list
 * reads use the same shape untracked. Shared helpers apply a word search, an inclusive
 * date-overlap test and named periods taken from the UTC date.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Leaves;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Leave requests; reads come with the employee (department, position) and the reviewing user.
/// </summary>
public class LeaveRequestRepository : Repository<LeaveRequest>, ILeaveRequestRepository
{
    public LeaveRequestRepository(TenantDbContext context) : base(context) { }

    /// <summary>
    /// Employee is included twice because each ThenInclude follows one branch; together they load
    /// both the department and the position.
    /// </summary>
    private IQueryable<LeaveRequest> Detailed => Set
        .Include(r => r.Employee).ThenInclude(e => e!.Department)
        .Include(r => r.Employee).ThenInclude(e => e!.Position)
        .Include(r => r.ReviewedByUser);

    private IQueryable<LeaveRequest> Listed => Detailed.AsNoTracking();

    public async Task<PagedResult<LeaveRequest>> GetPagedAsync(LeaveRequestFilterDto filter)
    {
        var query = Search(Listed, filter.SearchTerm);
        if (filter.Category.HasValue)
            query = query.Where(r => r.Category == filter.Category.Value);
        if (filter.Status.HasValue)
            query = query.Where(r => r.Status == filter.Status.Value);
        // An unrecognised or empty period yields null and leaves the query unfiltered.
        if (PeriodRange(filter.Period) is { } period)
            query = Overlapping(query, period.Start, period.End);

        // Newest first, with Id ordering requests created at the same instant so pages do not
        // overlap.
        return await PageAsync(query.OrderByDescending(r => r.CreatedAt).ThenBy(r => r.Id), filter.Page, filter.PageSize);
    }

    /// <summary>
    /// Tracked, unlike the lists, so edits to the returned request are picked up when the context
    /// saves.
    /// </summary>
    public Task<LeaveRequest?> GetByIdWithDetailsAsync(Guid id) => Detailed.FirstOrDefaultAsync(r => r.Id == id);

    public Task<List<LeaveRequest>> GetOverlappingMonthAsync(int year, int month, Guid? departmentId = null)
    {
        // Runs from day 1 to the day before the next month's first, so month 2 ends on day 28 or
        // 29; a month outside 1 to 12 makes the DateOnly constructor throw.
        var start = new DateOnly(year, month, 1);
        var query = Overlapping(Listed, start, start.AddMonths(1).AddDays(-1));
        if (departmentId.HasValue)
            query = query.Where(r => r.Employee!.DepartmentId == departmentId.Value);
        return query.OrderBy(r => r.StartDate).ThenBy(r => r.CreatedAt).ToListAsync();
    }

    public Task<List<LeaveRequest>> GetRecentPendingAsync(int take) =>
        Listed.Where(r => r.Status == LeaveRequestStatus.Pending)
            .OrderByDescending(r => r.CreatedAt)
            .Take(take)
            .ToListAsync();

    public async Task<Dictionary<LeaveRequestStatus, int>> CountByStatusAsync(DateOnly? rangeStart = null, DateOnly? rangeEnd = null)
    {
        // Each bound is optional: with only rangeEnd, requests starting by then count; with only
        // rangeStart, those ending from then on; with neither, every request.
        var query = Set.AsQueryable();
        if (rangeEnd.HasValue)
            query = query.Where(r => r.StartDate <= rangeEnd.Value);
        if (rangeStart.HasValue)
            query = query.Where(r => r.EndDate >= rangeStart.Value);
        var counts = await query.GroupBy(r => r.Status)
            .Select(g => new { Status = g.Key, Count = g.Count() })
            .ToListAsync();
        // Statuses with no requests are missing from the dictionary, not zero.
        return counts.ToDictionary(c => c.Status, c => c.Count);
    }

    /// <summary>
    /// Adds each matching request's full BusinessDays, so a request running past either end of the
    /// range contributes all of its days.
    /// </summary>
    public Task<int> SumApprovedBusinessDaysAsync(DateOnly rangeStart, DateOnly rangeEnd) =>
        Overlapping(Set.Where(r => r.Status == LeaveRequestStatus.Approved), rangeStart, rangeEnd)
            .SumAsync(r => r.BusinessDays);

    public async Task<PagedResult<LeaveRequest>> GetHistoryPagedAsync(LeaveHistoryFilterDto filter)
    {
        var query = Search(Listed.Where(r => r.Status != LeaveRequestStatus.Pending), filter.SearchTerm);
        if (filter.Category.HasValue)
            query = query.Where(r => r.Category == filter.Category.Value);

        // Keeps each employee's requests together, with EmployeeId separating people of the same
        // name, then puts the latest reviewed first, using CreatedAt when ReviewedAt is null.
        var ordered = query
            .OrderBy(r => r.Employee!.FirstName).ThenBy(r => r.Employee!.LastName).ThenBy(r => r.EmployeeId)
            .ThenByDescending(r => r.ReviewedAt ?? r.CreatedAt).ThenBy(r => r.Id);
        return await PageAsync(ordered, filter.Page, filter.PageSize);
    }

    public Task<List<LeaveRequest>> GetOverlappingRangeWithDetailsAsync(DateOnly rangeStart, DateOnly rangeEnd, LeaveRequestStatus? status)
    {
        var query = Overlapping(Listed, rangeStart, rangeEnd);
        if (status.HasValue)
            query = query.Where(r => r.Status == status.Value);
        return query.OrderBy(r => r.StartDate).ThenBy(r => r.CreatedAt).ToListAsync();
    }

    public Task<List<LeaveRequest>> GetByEmployeeAsync(Guid employeeId, LeaveRequestStatus? status = null) =>
        Set.AsNoTracking()
            .Where(r => r.EmployeeId == employeeId && (status == null || r.Status == status))
            .OrderByDescending(r => r.CreatedAt)
            .ToListAsync();

    public Task<List<LeaveRequest>> GetApprovedOverlappingForEmployeeAsync(Guid employeeId, DateOnly rangeStart, DateOnly rangeEnd) =>
        Overlapping(Set.AsNoTracking(), rangeStart, rangeEnd)
            .Where(r => r.EmployeeId == employeeId && r.Status == LeaveRequestStatus.Approved)
            .OrderBy(r => r.StartDate)
            .ToListAsync();

    /// <summary>
    /// Both ends are inclusive: a request ending on start or beginning on end overlaps.
    /// </summary>
    private static IQueryable<LeaveRequest> Overlapping(IQueryable<LeaveRequest> query, DateOnly start, DateOnly end) =>
        query.Where(r => r.StartDate <= end && r.EndDate >= start);

    private static IQueryable<LeaveRequest> Search(IQueryable<LeaveRequest> query, string? searchTerm)
    {
        if (string.IsNullOrWhiteSpace(searchTerm))
            return query;
        // Every word must match some field: for "ann 042" a request stays only if a name or the
        // code contains "ann" and a name or the code contains "042".
        foreach (var word in searchTerm.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            query = query.Where(r => r.Employee!.FirstName.Contains(word) || r.Employee.LastName.Contains(word)
                || (r.Employee.MiddleName != null && r.Employee.MiddleName.Contains(word))
                || r.Employee.EmployeeCode.Contains(word));
        return query;
    }

    /// <summary>"This Month", "Last Month", "This Quarter" or "This Year" by the UTC date; anything else is no filter.</summary>
    private static (DateOnly Start, DateOnly End)? PeriodRange(string? period)
    {
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        var month = new DateOnly(today.Year, today.Month, 1);
        // First month of the current quarter: in month 5, (5 - 1) / 3 * 3 + 1 = 4; in month 12, 11
        // / 3 * 3 + 1 = 10.
        var quarter = new DateOnly(today.Year, (today.Month - 1) / 3 * 3 + 1, 1);
        // Keys are trimmed and compared in lower case; "last month" ends the day before this
        // month's first, so January steps back into December.
        return period?.Trim().ToLowerInvariant() switch
        {
            "this month" => (month, month.AddMonths(1).AddDays(-1)),
            "last month" => (month.AddMonths(-1), month.AddDays(-1)),
            "this quarter" => (quarter, quarter.AddMonths(3).AddDays(-1)),
            "this year" => (new DateOnly(today.Year, 1, 1), new DateOnly(today.Year, 12, 31)),
            _ => null
        };
    }

    private static Task<PagedResult<LeaveRequest>> PageAsync(IQueryable<LeaveRequest> ordered, int page, int pageSize) =>
        ordered.ToPagedResultAsync(page, pageSize, 10);
}
