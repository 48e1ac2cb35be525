/*
 * Declares payroll adjustment storage with detail, paged, per-run-period and period summary
 * queries.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Payroll;
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

public interface IPayrollAdjustmentRepository : IRepository<PayrollAdjustment>
{
    Task<PayrollAdjustment?> GetDetailAsync(Guid id);
    Task<PagedResult<PayrollAdjustment>> GetPagedAsync(PayrollAdjustmentFilterDto filter);
    /// <summary>
    /// Takes a run id together with a year and month, so adjustments are matched to both the run
    /// and its period.
    /// </summary>
    Task<List<PayrollAdjustment>> GetApplicableForRunPeriodAsync(Guid runId, int year, int month);
    /// <summary>
    /// The summary returns a tuple of decimal earnings, decimal deductions and an included count
    /// for a year and month, with an optional payroll run id.
    /// </summary>
    Task<(decimal Earnings, decimal Deductions, int Included)> GetSummaryForPeriodAsync(int year, int month, Guid? payrollRunId);

    /// <summary>Tracked read used by mutation flows (Apply / Cancel). Includes employee + run.</summary>
    Task<PayrollAdjustment?> GetTrackedByIdAsync(Guid id);
}
