/*
 * Stores and reads monthly payroll runs. Reads are untracked except in the GetTracked methods,
 * which return entities the caller can change and save. Lists order by period, newest first,
 * through ByPeriodDescending, and AddAsync wraps the base insert to take a failed run back out of
 * the context.
 */
using HRSystem.Application.Common;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Payroll runs, one per calendar month (unique index UX_PayrollRuns_Period), newest period first.
/// </summary>
public class PayrollRunRepository : Repository<PayrollRun>, IPayrollRunRepository
{
    public PayrollRunRepository(TenantDbContext context) : base(context) { }

    /// <summary>
    /// A failed insert (for example a second run for the same period) is taken out of the context
    /// before the error goes on, so later saves of this request do not repeat it.
    /// </summary>
    public override async Task<PayrollRun> AddAsync(PayrollRun entity)
    {
        try
        {
            return await base.AddAsync(entity);
        }
        catch (DbUpdateException)
        {
            Context.Entry(entity).State = EntityState.Detached;
            throw;
        }
    }

    /// <summary>
    /// Untracked lookup by period; GetTrackedByPeriodAsync is the version to use when the run will
    /// be changed.
    /// </summary>
    public Task<PayrollRun?> GetByPeriodAsync(int year, int month) =>
        Set.AsNoTracking().FirstOrDefaultAsync(r => r.PeriodYear == year && r.PeriodMonth == month);

    public Task<PayrollRun?> GetTrackedByPeriodAsync(int year, int month) =>
        Set.FirstOrDefaultAsync(r => r.PeriodYear == year && r.PeriodMonth == month);

    public Task<PayrollRun?> GetByIdWithEntriesAsync(Guid id) => Set.AsNoTracking().FirstOrDefaultAsync(r => r.Id == id);

    public Task<PagedResult<PayrollRun>> GetPagedAsync(int page, int pageSize) =>
        ByPeriodDescending(Set.AsNoTracking()).ToPagedResultAsync(page, pageSize);

    /// <summary>
    /// Only Paid runs count; the latest payment time wins, and the period breaks ties between runs
    /// with the same PaidAt.
    /// </summary>
    public Task<PayrollRun?> GetLatestAsync() =>
        Set.AsNoTracking().Where(r => r.Status == PayrollRunStatus.Paid)
            .OrderByDescending(r => r.PaidAt).ThenByDescending(r => r.PeriodYear).ThenByDescending(r => r.PeriodMonth)
            .FirstOrDefaultAsync();

    public Task<PayrollRun?> GetTrackedByIdAsync(Guid id) => Set.FirstOrDefaultAsync(r => r.Id == id);

    public Task<List<PayrollRun>> GetRecentCompletedRunsAsync(int maxMonths)
    {
        var today = DateTime.UtcNow;
        // Example: with maxMonths 3 in June, first is 1 April of the same year, so April, May and
        // June qualify; a maxMonths of 0 or less is treated as 1, which keeps only the current
        // month.
        var first = new DateTime(today.Year, today.Month, 1).AddMonths(-(Math.Max(maxMonths, 1) - 1));
        // year * 12 + month turns a period into one rising number, so December of year Y (Y*12+12)
        // comes before January of Y+1 (Y*12+13).
        var firstKey = first.Year * 12 + first.Month;
        // Only Paid runs are returned, and there is no upper bound, so paid runs for later periods
        // are included too.
        return ByPeriodDescending(Set.AsNoTracking()
                .Where(r => r.Status == PayrollRunStatus.Paid && r.PeriodYear * 12 + r.PeriodMonth >= firstKey))
            .ToListAsync();
    }

    private static IOrderedQueryable<PayrollRun> ByPeriodDescending(IQueryable<PayrollRun> query) =>
        query.OrderByDescending(r => r.PeriodYear).ThenByDescending(r => r.PeriodMonth);
}
