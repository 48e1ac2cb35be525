/*
 * Reads and writes payroll lines for a run and for an employee's own payslip views. Detailed loads
 * the employee with department and position, plus the run, without tracking; the GetTracked
 * methods and the bulk writes use the bare set so that changes can be saved. Filter, ByName,
 * ByPeriodDescending and PageAsync build the listing queries, and Visible limits what an employee
 * sees to lines in an allowed status within runs in an allowed status.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Payroll;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Payroll lines; reads come with the employee (department, position) and the run, ordered by employee name.
/// An employee sees a line once its run is processed and the line calculated or paid.
/// </summary>
public class PayrollEntryRepository : Repository<PayrollEntry>, IPayrollEntryRepository
{
    /// <summary>
    /// Run statuses in which lines may show to their employee; the query translates the array into
    /// an IN list.
    /// </summary>
    private static readonly PayrollRunStatus[] VisibleRunStatuses =
        { PayrollRunStatus.Processed, PayrollRunStatus.Finalized, PayrollRunStatus.Paid };

    /// <summary>
    /// Line statuses that may show to their employee; in Visible, the line status and the run
    /// status must both match.
    /// </summary>
    private static readonly PayrollEntryStatus[] VisibleEntryStatuses =
        { PayrollEntryStatus.Calculated, PayrollEntryStatus.Paid };

    public PayrollEntryRepository(TenantDbContext context) : base(context) { }

    private IQueryable<PayrollEntry> Detailed => Set.AsNoTracking()
        .Include(e => e.Employee).ThenInclude(e => e!.Department)
        .Include(e => e.Employee).ThenInclude(e => e!.Position)
        .Include(e => e.PayrollRun);

    /// <summary>
    /// Both status lists must match, so a calculated line stays hidden while its run is in a status
    /// outside VisibleRunStatuses.
    /// </summary>
    private IQueryable<PayrollEntry> Visible(Guid employeeId) => Detailed.Where(e => e.EmployeeId == employeeId
        && VisibleEntryStatuses.Contains(e.Status) && VisibleRunStatuses.Contains(e.PayrollRun!.Status));

    public Task<PayrollEntry?> GetByRunAndEmployeeAsync(Guid runId, Guid employeeId) =>
        Detailed.FirstOrDefaultAsync(e => e.PayrollRunId == runId && e.EmployeeId == employeeId);

    public Task<PayrollEntry?> GetTrackedByRunAndEmployeeAsync(Guid runId, Guid employeeId) =>
        Set.FirstOrDefaultAsync(e => e.PayrollRunId == runId && e.EmployeeId == employeeId);

    public Task<PagedResult<PayrollEntry>> GetByRunPagedAsync(Guid runId, PayrollRunLinesFilterDto filter)
    {
        // Filter applies search and status first; the department filter is specific to this
        // listing.
        var query = Filter(Detailed.Where(e => e.PayrollRunId == runId), filter.Search, filter.Status);
        if (filter.DepartmentId.HasValue)
            query = query.Where(e => e.Employee!.DepartmentId == filter.DepartmentId.Value);
        return PageAsync(ByName(query), filter.Page, filter.PageSize);
    }

    public Task<List<PayrollEntry>> GetTrackedByRunAsync(Guid runId) =>
        Set.Where(e => e.PayrollRunId == runId).ToListAsync();

    public Task<List<PayrollEntry>> GetByRunAsync(Guid runId) =>
        ByName(Detailed.Where(e => e.PayrollRunId == runId)).ToListAsync();

    public Task<int> CountByRunFilteredAsync(Guid runId, string? search, PayrollEntryStatus? status) =>
        Filter(Set.Where(e => e.PayrollRunId == runId), search, status).CountAsync();

    /// <summary>
    /// Status is passed as null, so this report page lists lines of every status.
    /// </summary>
    public Task<PagedResult<PayrollEntry>> GetByRunFilteredPagedAsync(Guid runId, PayrollReportEmployeeFilterDto filter) =>
        PageAsync(ByName(Filter(Detailed.Where(e => e.PayrollRunId == runId), filter.Search, null)), filter.Page, filter.PageSize);

    public async Task AddRangeAsync(IEnumerable<PayrollEntry> entries)
    {
        // Adds and saves in one call, so all the new lines are written by a single
        // SaveChangesAsync.
        Set.AddRange(entries);
        await Context.SaveChangesAsync();
    }

    public async Task UpdateRangeAsync(IEnumerable<PayrollEntry> entries)
    {
        foreach (var entry in entries)
        {
            // Lines already tracked, for example from GetTrackedByRunAsync, are saved through
            // change detection; only detached ones are attached with Update, which marks all their
            // columns modified.
            if (Context.Entry(entry).State == EntityState.Detached)
                Set.Update(entry);
        }
        await Context.SaveChangesAsync();
    }

    public Task<int> CountByRunAsync(Guid runId) => Set.CountAsync(e => e.PayrollRunId == runId);

    public Task<bool> HasAnyPaidEntryAsync(Guid runId) =>
        Set.AnyAsync(e => e.PayrollRunId == runId && e.Status == PayrollEntryStatus.Paid);

    public Task<PagedResult<PayrollEntry>> GetVisibleByEmployeePagedAsync(Guid employeeId, int page, int pageSize, int? year = null)
    {
        var query = Visible(employeeId);
        // Year filters on the run's period, not on the line's creation date.
        if (year.HasValue)
            query = query.Where(e => e.PayrollRun!.PeriodYear == year.Value);
        return PageAsync(ByPeriodDescending(query), page, pageSize);
    }

    public Task<PayrollEntry?> GetLatestVisibleByEmployeeAsync(Guid employeeId, int? year = null, int? month = null)
    {
        var query = Visible(employeeId);
        if (year.HasValue)
            query = query.Where(e => e.PayrollRun!.PeriodYear == year.Value);
        if (month.HasValue)
            query = query.Where(e => e.PayrollRun!.PeriodMonth == month.Value);
        // Newest period first, so without a month this returns the most recent visible line, and
        // with a year and a month it returns the line for that period.
        return ByPeriodDescending(query).FirstOrDefaultAsync();
    }

    private static IQueryable<PayrollEntry> Filter(IQueryable<PayrollEntry> query, string? search, PayrollEntryStatus? status)
    {
        if (status.HasValue)
            query = query.Where(e => e.Status == status.Value);
        if (string.IsNullOrWhiteSpace(search))
            return query;
        // Each word adds its own Where, so every word must match the first, last or middle name or
        // the employee code.
        foreach (var word in search.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            query = query.Where(e => e.Employee!.FirstName.Contains(word) || e.Employee.LastName.Contains(word)
                || (e.Employee.MiddleName != null && e.Employee.MiddleName.Contains(word))
                || e.Employee.EmployeeCode.Contains(word));
        return query;
    }

    /// <summary>
    /// EmployeeId as the last key fixes the order of employees with the same name, which keeps
    /// pages stable.
    /// </summary>
    private static IOrderedQueryable<PayrollEntry> ByName(IQueryable<PayrollEntry> query) =>
        query.OrderBy(e => e.Employee!.LastName).ThenBy(e => e.Employee!.FirstName).ThenBy(e => e.EmployeeId);

    /// <summary>
    /// CreatedAt breaks ties when one employee has more than one line in the same period.
    /// </summary>
    private static IOrderedQueryable<PayrollEntry> ByPeriodDescending(IQueryable<PayrollEntry> query) =>
        query.OrderByDescending(e => e.PayrollRun!.PeriodYear).ThenByDescending(e => e.PayrollRun!.PeriodMonth)
            .ThenByDescending(e => e.CreatedAt);

    private static Task<PagedResult<PayrollEntry>> PageAsync(IQueryable<PayrollEntry> ordered, int page, int pageSize) =>
        ordered.ToPagedResultAsync(page, pageSize);
}
