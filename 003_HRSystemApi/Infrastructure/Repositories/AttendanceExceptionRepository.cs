/*
 * Queries attendance exceptions for lists, per-employee ranges, duplicate checks and dashboard
 * figures. The paged list starts from the untracked detailed query and applies the search term to
 * employee names and code. Each given filter then narrows the rows further, Sort picks the order,
 * and ToPagedResultAsync counts all matching rows and takes one page. Counts, grouping and the
 * resolution average run on the plain set without includes.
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
/// Attendance exceptions; lists come with the employee, its department and position.
/// </summary>
public class AttendanceExceptionRepository : Repository<AttendanceException>, IAttendanceExceptionRepository
{
    public AttendanceExceptionRepository(TenantDbContext context) : base(context) { }

    /// <summary>
    /// Rows from this query are untracked; passing one to UpdateAsync attaches it with Update,
    /// which marks the whole entity modified.
    /// </summary>
    private IQueryable<AttendanceException> Detailed => Set.AsNoTracking()
        .Include(x => x.Employee).ThenInclude(e => e!.Department)
        .Include(x => x.Employee).ThenInclude(e => e!.Position);

    public async Task<PagedResult<AttendanceException>> GetPagedAsync(AttendanceExceptionFilterDto filter)
    {
        // A blank search term leaves the query unchanged.
        var query = Detailed.WhereEmployeeMatches(x => x.Employee, filter.SearchTerm);
        // Every filter that has a value narrows the rows further.
        if (filter.EmployeeId.HasValue)
            query = query.Where(x => x.EmployeeId == filter.EmployeeId.Value);
        if (filter.DepartmentId.HasValue)
            query = query.Where(x => x.Employee!.DepartmentId == filter.DepartmentId.Value);
        // Both date bounds are inclusive.
        if (filter.DateFrom.HasValue)
            query = query.Where(x => x.Date >= filter.DateFrom.Value);
        if (filter.DateTo.HasValue)
            query = query.Where(x => x.Date <= filter.DateTo.Value);
        if (filter.ExceptionType.HasValue)
            query = query.Where(x => x.ExceptionType == filter.ExceptionType.Value);
        if (filter.Status.HasValue)
            query = query.Where(x => x.Status == filter.Status.Value);

        // Ordering happens before paging, so each page is a slice of one fixed order.
        return await Sort(query, filter.SortBy, filter.SortDescending).ToPagedResultAsync(filter.Page, filter.PageSize);
    }

    public Task<List<AttendanceException>> GetByEmployeeAndDateRangeAsync(Guid employeeId, DateOnly from, DateOnly to) =>
        Set.AsNoTracking()
            .Where(x => x.EmployeeId == employeeId && x.Date >= from && x.Date <= to)
            .OrderBy(x => x.Date).ThenBy(x => x.CreatedAt)
            .ToListAsync();

    /// <summary>
    /// excludeId lets an edit check for duplicates without counting the row being edited.
    /// </summary>
    public Task<bool> ExistsForEmployeeDateTypeAsync(Guid employeeId, DateOnly date, AttendanceExceptionType type, Guid? excludeId = null) =>
        Set.AnyAsync(x => x.EmployeeId == employeeId && x.Date == date && x.ExceptionType == type
                          && (excludeId == null || x.Id != excludeId));

    /// <summary>
    /// Only types that occur in the range appear; a type with no rows is absent, not zero.
    /// </summary>
    public Task<Dictionary<AttendanceExceptionType, int>> GetCountByTypeAsync(DateOnly from, DateOnly to) =>
        Set.Where(x => x.Date >= from && x.Date <= to)
            .GroupBy(x => x.ExceptionType)
            .Select(g => new { Type = g.Key, Count = g.Count() })
            .ToDictionaryAsync(x => x.Type, x => x.Count);

    /// <summary>
    /// Counts exceptions in every status.
    /// </summary>
    public Task<int> GetCountForDateAsync(DateOnly date) => Set.CountAsync(x => x.Date == date);

    public Task<List<AttendanceException>> GetPendingAsync() =>
        Detailed.Where(x => x.Status == AttendanceExceptionStatus.Pending)
            .OrderByDescending(x => x.Date).ThenByDescending(x => x.CreatedAt)
            .ToListAsync();

    public Task<int> CountPendingForPeriodAsync(DateOnly periodStart, DateOnly periodEnd) =>
        Set.CountAsync(x => x.Status == AttendanceExceptionStatus.Pending && x.Date >= periodStart && x.Date <= periodEnd);

    /// <summary>
    /// The range filters on the exception's Date, and only resolved rows count. Example: two rows
    /// resolved 2 and 5 hours after creation average 3.5; one resolved 10 minutes after gives 0.17.
    /// </summary>
    public async Task<decimal> GetAverageResolutionTimeHoursAsync(DateOnly from, DateOnly to)
    {
        var resolved = await Set
            .Where(x => x.Date >= from && x.Date <= to && x.ResolvedAt != null)
            .Select(x => new { x.CreatedAt, ResolvedAt = x.ResolvedAt!.Value })
            .ToListAsync();
        // With no resolved rows the average is 0 instead of an error from Average on an empty
        // list.
        if (resolved.Count == 0)
            return 0m;
        // Average in memory over TotalHours, then rounded to two decimals.
        return Math.Round((decimal)resolved.Average(x => (x.ResolvedAt - x.CreatedAt).TotalHours), 2);
    }

    /// <summary>
    /// sortBy matches without case. Name sorts break ties by date, and a null or unknown key sorts
    /// by Date, then CreatedAt, with Id ascending as the last tie-break even when descending.
    /// </summary>
    private static IQueryable<AttendanceException> Sort(IQueryable<AttendanceException> query, string? sortBy, bool descending) =>
        sortBy?.ToLowerInvariant() switch
        {
            "employeename" or "name" => descending
                ? query.OrderByDescending(x => x.Employee!.FirstName).ThenByDescending(x => x.Employee!.LastName).ThenByDescending(x => x.Date)
                : query.OrderBy(x => x.Employee!.FirstName).ThenBy(x => x.Employee!.LastName).ThenBy(x => x.Date),
            "exceptiontype" or "type" => descending
                ? query.OrderByDescending(x => x.ExceptionType).ThenByDescending(x => x.Date)
                : query.OrderBy(x => x.ExceptionType).ThenBy(x => x.Date),
            "status" => descending
                ? query.OrderByDescending(x => x.Status).ThenByDescending(x => x.Date)
                : query.OrderBy(x => x.Status).ThenBy(x => x.Date),
            "createdat" => descending
                ? query.OrderByDescending(x => x.CreatedAt)
                : query.OrderBy(x => x.CreatedAt),
            _ => descending
                ? query.OrderByDescending(x => x.Date).ThenByDescending(x => x.CreatedAt).ThenBy(x => x.Id)
                : query.OrderBy(x => x.Date).ThenBy(x => x.CreatedAt).ThenBy(x => x.Id),
        };

}
