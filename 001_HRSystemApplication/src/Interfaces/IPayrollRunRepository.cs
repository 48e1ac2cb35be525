using HRSystem.Application.Common;
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Runs are found by calendar year and month or by id. Every single-run lookup is nullable, so a
/// period or id with no run must be handled.
/// </summary>
public interface IPayrollRunRepository : IRepository<PayrollRun>
{
    /// <summary>Full run + payroll lines by calendar month (no employee filter).</summary>
    Task<PayrollRun?> GetByPeriodAsync(int year, int month);

    /// <summary>Lightweight run entity for status transitions (no lines).</summary>
    Task<PayrollRun?> GetTrackedByPeriodAsync(int year, int month);

    /// <summary>
    /// Id counterpart of GetByPeriodAsync. Returns null when no run has this id.
    /// </summary>
    Task<PayrollRun?> GetByIdWithEntriesAsync(Guid id);
    Task<PagedResult<PayrollRun>> GetPagedAsync(int page, int pageSize);

    /// <summary>Most recently paid run with lines (for legacy dashboard / monthly summary).</summary>
    Task<PayrollRun?> GetLatestAsync();

    /// <summary>Payroll run entity without lines, for status mutations.</summary>
    Task<PayrollRun?> GetTrackedByIdAsync(Guid id);

    /// <summary>Runs that ended in Paid within the last <paramref name="maxMonths"/> calendar months by period.</summary>
    Task<List<PayrollRun>> GetRecentCompletedRunsAsync(int maxMonths);
}
