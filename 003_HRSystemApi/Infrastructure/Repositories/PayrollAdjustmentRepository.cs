/*
 * Reads payroll bonus and deduction adjustments for listing, for a run's calculation and for
 * period totals. Paged and single reads load the employee and skip change tracking, while
 * GetTrackedByIdAsync returns a tracked entity so edits can be saved. ForRun holds the rule for
 * which adjustments a run takes, and both the run list and the run summary use it, so they see the
 * same rows.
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
/// Bonus and deduction adjustments with their employee. A run takes those bound to it plus the
/// unbound ones effective in its month.
/// </summary>
public class PayrollAdjustmentRepository : Repository<PayrollAdjustment>, IPayrollAdjustmentRepository
{
    public PayrollAdjustmentRepository(TenantDbContext context) : base(context) { }

    /// <summary>
    /// Loads the employee with each adjustment and adds no tracking option, so each method decides
    /// whether its result is tracked.
    /// </summary>
    private IQueryable<PayrollAdjustment> Detailed => Set.Include(a => a.Employee);

    public Task<PayrollAdjustment?> GetDetailAsync(Guid id) => Detailed.AsNoTracking().FirstOrDefaultAsync(a => a.Id == id);

    public async Task<PagedResult<PayrollAdjustment>> GetPagedAsync(PayrollAdjustmentFilterDto filter)
    {
        var query = Detailed.AsNoTracking();
        // Year and month filter independently: PeriodMonth 3 without a year returns March
        // adjustments of every year.
        if (filter.PeriodYear.HasValue)
            query = query.Where(a => a.EffectiveDate.Year == filter.PeriodYear.Value);
        if (filter.PeriodMonth.HasValue)
            query = query.Where(a => a.EffectiveDate.Month == filter.PeriodMonth.Value);
        if (filter.PayrollRunId.HasValue)
            query = query.Where(a => a.PayrollRunId == filter.PayrollRunId.Value);
        if (filter.EmployeeId.HasValue)
            query = query.Where(a => a.EmployeeId == filter.EmployeeId.Value);
        if (filter.AdjustmentType.HasValue)
            query = query.Where(a => a.AdjustmentType == filter.AdjustmentType.Value);
        if (!string.IsNullOrWhiteSpace(filter.Search))
        {
            // Each word adds its own Where, so every word must be found in at least one of the
            // name fields, employee code or reason. Splitting drops empty entries, so repeated
            // spaces create no empty words.
            foreach (var word in filter.Search.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                query = query.Where(a => a.Employee!.FirstName.Contains(word) || a.Employee.LastName.Contains(word)
                    || (a.Employee.MiddleName != null && a.Employee.MiddleName.Contains(word))
                    || a.Employee.EmployeeCode.Contains(word) || a.Reason.Contains(word));
        }

        // Newest effective date first; CreatedAt and then Id break ties so pages stay stable
        // between requests.
        return await query
            .OrderByDescending(a => a.EffectiveDate).ThenByDescending(a => a.CreatedAt).ThenBy(a => a.Id).ToPagedResultAsync(filter.Page, filter.PageSize);
    }

    /// <summary>
    /// Oldest effective date first, so a run's adjustments come in the order they took effect.
    /// </summary>
    public Task<List<PayrollAdjustment>> GetApplicableForRunPeriodAsync(Guid runId, int year, int month) =>
        ForRun(Set.AsNoTracking(), runId, year, month)
            .OrderBy(a => a.EffectiveDate).ThenBy(a => a.CreatedAt)
            .ToListAsync();

    /// <summary>
    /// With a run id the run's applicable adjustments are summed; without one, every adjustment effective in the month.
    /// </summary>
    public async Task<(decimal Earnings, decimal Deductions, int Included)> GetSummaryForPeriodAsync(int year, int month, Guid? payrollRunId)
    {
        // Without a run id the month filter also counts adjustments already bound to any run,
        // unlike ForRun, which leaves out those bound to a different run.
        var query = payrollRunId.HasValue
            ? ForRun(Set, payrollRunId.Value, year, month)
            : Set.Where(a => a.EffectiveDate.Year == year && a.EffectiveDate.Month == month);
        // Grouping by type in the database returns at most one row per type instead of every
        // adjustment.
        var totals = await query.GroupBy(a => a.AdjustmentType)
            .Select(g => new { Type = g.Key, Amount = g.Sum(a => a.Amount), Count = g.Count() })
            .ToListAsync();
        // A missing type sums to zero, so an empty period gives (0, 0, 0); a type other than Bonus
        // or Deduction would be counted in Included but in neither total.
        return (
            totals.Where(t => t.Type == PayrollAdjustmentType.Bonus).Sum(t => t.Amount),
            totals.Where(t => t.Type == PayrollAdjustmentType.Deduction).Sum(t => t.Amount),
            totals.Sum(t => t.Count));
    }

    /// <summary>
    /// Tracked and with its employee, so changes made to the result are written by the context's
    /// next save.
    /// </summary>
    public Task<PayrollAdjustment?> GetTrackedByIdAsync(Guid id) => Detailed.FirstOrDefaultAsync(a => a.Id == id);

    /// <summary>
    /// An adjustment belongs to the run if it is bound to it, or if it is unbound and effective in
    /// the run's year and month; one bound to another run is left out even when its date falls in
    /// this month.
    /// </summary>
    private static IQueryable<PayrollAdjustment> ForRun(IQueryable<PayrollAdjustment> query, Guid runId, int year, int month) =>
        query.Where(a => a.PayrollRunId == runId
            || (a.PayrollRunId == null && a.EffectiveDate.Year == year && a.EffectiveDate.Month == month));
}
