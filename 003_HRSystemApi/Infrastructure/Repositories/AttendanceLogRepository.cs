/*
 * Reads and writes attendance log rows through EF Core. Display lists use the no-tracking Detailed
 * query. The single-day lookups used for editing return tracked rows, so a caller can change them
 * and save through the same context. GetPagedAsync applies the search and optional filters, then
 * Sort, then paging. Status counts are grouped in the database. The average check-in and total
 * hours pull a small projection and do the arithmetic in memory.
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
/// Attendance punches; lists come with the employee, its department and position.
/// </summary>
public class AttendanceLogRepository : Repository<AttendanceLog>, IAttendanceLogRepository
{
    public AttendanceLogRepository(TenantDbContext context) : base(context) { }

    /// <summary>
    /// Read-only shape for lists: not tracked, with Employee loaded plus its Department and
    /// Position. Employee is included twice so that each ThenInclude hangs off it.
    /// </summary>
    private IQueryable<AttendanceLog> Detailed => Set.AsNoTracking()
        .Include(l => l.Employee).ThenInclude(e => e!.Department)
        .Include(l => l.Employee).ThenInclude(e => e!.Position);

    /// <summary>
    /// Tracked and loads only Employee, so a caller can edit the returned log and save it.
    /// </summary>
    public override Task<AttendanceLog?> GetByIdAsync(Guid id) =>
        Set.Include(l => l.Employee).FirstOrDefaultAsync(l => l.Id == id);

    public async Task<PagedResult<AttendanceLog>> GetPagedAsync(AttendanceLogFilterDto filter)
    {
        // The search runs first, and every filter below narrows it further, so all given criteria
        // must hold together.
        var query = Detailed.WhereEmployeeMatches(l => l.Employee, filter.SearchTerm);
        if (filter.EmployeeId.HasValue)
            query = query.Where(l => l.EmployeeId == filter.EmployeeId.Value);
        if (filter.DepartmentId.HasValue)
            query = query.Where(l => l.Employee!.DepartmentId == filter.DepartmentId.Value);
        // DateFrom and DateTo are both inclusive; either may be left out for an open-ended range.
        if (filter.DateFrom.HasValue)
            query = query.Where(l => l.Date >= filter.DateFrom.Value);
        if (filter.DateTo.HasValue)
            query = query.Where(l => l.Date <= filter.DateTo.Value);
        if (filter.Status.HasValue)
            query = query.Where(l => l.Status == filter.Status.Value);

        // Sorting comes before paging so each page is cut from one fixed order.
        return await Sort(query, filter.SortBy, filter.SortDescending).ToPagedResultAsync(filter.Page, filter.PageSize);
    }

    /// <summary>
    /// Not tracked; both ends inclusive, and each day's rows are in check-in order.
    /// </summary>
    public Task<List<AttendanceLog>> GetByEmployeeAndDateRangeAsync(Guid employeeId, DateOnly from, DateOnly to) =>
        Set.AsNoTracking()
            .Where(l => l.EmployeeId == employeeId && l.Date >= from && l.Date <= to)
            .OrderBy(l => l.Date).ThenBy(l => l.CheckInTime)
            .ToListAsync();

    /// <summary>
    /// Ordering by EmployeeId keeps each employee's punches for the day next to each other.
    /// </summary>
    public Task<List<AttendanceLog>> GetByDateAsync(DateOnly date) =>
        Detailed.Where(l => l.Date == date)
            .OrderBy(l => l.EmployeeId).ThenBy(l => l.CheckInTime)
            .ToListAsync();

    /// <summary>
    /// Tracked; returns the earliest check-in of the day, with CreatedAt breaking ties.
    /// </summary>
    public Task<AttendanceLog?> GetByEmployeeAndDateAsync(Guid employeeId, DateOnly date) =>
        Set.Where(l => l.EmployeeId == employeeId && l.Date == date)
            .OrderBy(l => l.CheckInTime).ThenBy(l => l.CreatedAt)
            .FirstOrDefaultAsync();

    /// <summary>
    /// Tracked and in the reverse order of GetByEmployeeAndDateAsync, so the first element is the
    /// latest punch of the day.
    /// </summary>
    public Task<List<AttendanceLog>> GetTrackedByEmployeeAndDateAsync(Guid employeeId, DateOnly date) =>
        Set.Where(l => l.EmployeeId == employeeId && l.Date == date)
            .OrderByDescending(l => l.CheckInTime).ThenByDescending(l => l.CreatedAt)
            .ToListAsync();

    /// <summary>
    /// excludeId lets an edit check for another row on the same day without matching the row being
    /// edited.
    /// </summary>
    public Task<bool> ExistsForEmployeeDateAsync(Guid employeeId, DateOnly date, Guid? excludeId = null) =>
        Set.AnyAsync(l => l.EmployeeId == employeeId && l.Date == date && (excludeId == null || l.Id != excludeId));

    /// <summary>
    /// A status with no rows that day is absent from the dictionary rather than mapped to 0.
    /// </summary>
    public Task<Dictionary<AttendanceStatus, int>> GetCountByStatusForDateAsync(DateOnly date) =>
        CountByStatusAsync(Set.Where(l => l.Date == date));

    public Task<Dictionary<AttendanceStatus, int>> GetEmployeeStatusCountsAsync(Guid employeeId, DateOnly from, DateOnly to) =>
        CountByStatusAsync(Set.Where(l => l.EmployeeId == employeeId && l.Date >= from && l.Date <= to));

    public Task<List<AttendanceLog>> GetRecentLogsAsync(int count = 10) =>
        Detailed.OrderByDescending(l => l.Date).ThenByDescending(l => l.CheckInTime).ThenByDescending(l => l.CreatedAt)
            .Take(count)
            .ToListAsync();

    /// <summary>
    /// Averages each day's earliest check-in, so extra punches on one day do not weigh that day
    /// more. Example: day 1 at 08:00 and 13:00, day 2 at 09:00 gives minima of 28800 and 32400
    /// seconds, averaging 30600 seconds, which is 08:30:00.
    /// </summary>
    public async Task<TimeSpan?> GetAverageCheckInAsync(Guid employeeId, DateOnly from, DateOnly to)
    {
        var checkIns = await Set
            .Where(l => l.EmployeeId == employeeId && l.Date >= from && l.Date <= to && l.CheckInTime != null)
            .Select(l => new { l.Date, CheckIn = l.CheckInTime!.Value })
            .ToListAsync();
        // With no check-ins in the range the result is null rather than midnight.
        if (checkIns.Count == 0)
            return null;

        // The result is rounded to whole seconds.
        var firstPerDay = checkIns.GroupBy(c => c.Date).Select(g => g.Min(c => c.CheckIn).TotalSeconds).ToList();
        return TimeSpan.FromSeconds(Math.Round(firstPerDay.Average()));
    }

    public async Task<decimal> GetTotalHoursAsync(Guid employeeId, DateOnly from, DateOnly to)
    {
        // Only rows with both a check-in and a check-out count.
        var spans = await Set
            .Where(l => l.EmployeeId == employeeId && l.Date >= from && l.Date <= to
                        && l.CheckInTime != null && l.CheckOutTime != null)
            .Select(l => new { In = l.CheckInTime!.Value, Out = l.CheckOutTime!.Value })
            .ToListAsync();
        // Hours are summed as doubles and then rounded to two decimals. Example: 08:00–16:30 plus
        // 09:00–16:45 gives 8.5 + 7.75 = 16.25.
        return Math.Round((decimal)spans.Sum(s => (s.Out - s.In).TotalHours), 2);
    }

    /// <summary>
    /// Adds all logs and writes them with one SaveChangesAsync, then returns the list the caller
    /// passed in.
    /// </summary>
    public async Task<List<AttendanceLog>> AddRangeAsync(List<AttendanceLog> logs)
    {
        await Set.AddRangeAsync(logs);
        await Context.SaveChangesAsync();
        return logs;
    }

    /// <summary>
    /// The grouping and counting run in the database; only statuses that occur appear as keys.
    /// </summary>
    private static Task<Dictionary<AttendanceStatus, int>> CountByStatusAsync(IQueryable<AttendanceLog> query) =>
        query.GroupBy(l => l.Status)
            .Select(g => new { Status = g.Key, Count = g.Count() })
            .ToDictionaryAsync(x => x.Status, x => x.Count);

    /// <summary>
    /// The key is matched case-insensitively, so "CheckIn" becomes "checkin". Each named sort
    /// breaks ties on Date in the same direction. A null or unknown key falls to date, then
    /// check-in time, then Id. In that default branch the Id step stays ascending even when
    /// descending is set.
    /// </summary>
    private static IQueryable<AttendanceLog> Sort(IQueryable<AttendanceLog> query, string? sortBy, bool descending) =>
        sortBy?.ToLowerInvariant() switch
        {
            "employeename" or "name" => descending
                ? query.OrderByDescending(l => l.Employee!.FirstName).ThenByDescending(l => l.Employee!.LastName).ThenByDescending(l => l.Date)
                : query.OrderBy(l => l.Employee!.FirstName).ThenBy(l => l.Employee!.LastName).ThenBy(l => l.Date),
            "employeecode" => descending
                ? query.OrderByDescending(l => l.Employee!.EmployeeCode).ThenByDescending(l => l.Date)
                : query.OrderBy(l => l.Employee!.EmployeeCode).ThenBy(l => l.Date),
            "status" => descending
                ? query.OrderByDescending(l => l.Status).ThenByDescending(l => l.Date)
                : query.OrderBy(l => l.Status).ThenBy(l => l.Date),
            "checkin" or "checkintime" => descending
                ? query.OrderByDescending(l => l.CheckInTime).ThenByDescending(l => l.Date)
                : query.OrderBy(l => l.CheckInTime).ThenBy(l => l.Date),
            "checkout" or "checkouttime" => descending
                ? query.OrderByDescending(l => l.CheckOutTime).ThenByDescending(l => l.Date)
                : query.OrderBy(l => l.CheckOutTime).ThenBy(l => l.Date),
            _ => descending
                ? query.OrderByDescending(l => l.Date).ThenByDescending(l => l.CheckInTime).ThenBy(l => l.Id)
                : query.OrderBy(l => l.Date).ThenBy(l => l.CheckInTime).ThenBy(l => l.Id),
        };

}
