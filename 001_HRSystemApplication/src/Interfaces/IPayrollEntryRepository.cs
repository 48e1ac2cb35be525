using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Payroll;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

public interface IPayrollEntryRepository : IRepository<PayrollEntry>
{
    /// <summary>
    /// Untracked read. For edits, use GetTrackedByRunAndEmployeeAsync.
    /// </summary>
    Task<PayrollEntry?> GetByRunAndEmployeeAsync(Guid runId, Guid employeeId);
    Task<PayrollEntry?> GetTrackedByRunAndEmployeeAsync(Guid runId, Guid employeeId);
    Task<PagedResult<PayrollEntry>> GetByRunPagedAsync(Guid runId, PayrollRunLinesFilterDto filter);
    /// <summary>
    /// Tracked entries for the whole run. Changes to them are saved with the run.
    /// </summary>
    Task<List<PayrollEntry>> GetTrackedByRunAsync(Guid runId);
    /// <summary>Returns all entries for a run without pagination or tracking enabled. Used for aggregate computations.</summary>
    Task<List<PayrollEntry>> GetByRunAsync(Guid runId);
    /// <summary>Returns a count of entries matching optional search and status filters — no pagination.</summary>
    Task<int> CountByRunFilteredAsync(Guid runId, string? search, PayrollEntryStatus? status);
    /// <summary>
    /// Paged companion to CountByRunFilteredAsync. Keep the search and status filters in line with
    /// it.
    /// </summary>
    Task<PagedResult<PayrollEntry>> GetByRunFilteredPagedAsync(Guid runId, PayrollReportEmployeeFilterDto filter);
    Task AddRangeAsync(IEnumerable<PayrollEntry> entries);
    Task UpdateRangeAsync(IEnumerable<PayrollEntry> entries);
    Task<int> CountByRunAsync(Guid runId);
    /// <summary>
    /// Reports whether any entry in the run is paid.
    /// </summary>
    Task<bool> HasAnyPaidEntryAsync(Guid runId);
    /// <summary>
    /// Returns only visible entries. The year may be omitted.
    /// </summary>
    Task<PagedResult<PayrollEntry>> GetVisibleByEmployeePagedAsync(Guid employeeId, int page, int pageSize, int? year = null);
    /// <summary>
    /// Returns the single latest visible entry, or null. The year and month may be omitted.
    /// </summary>
    Task<PayrollEntry?> GetLatestVisibleByEmployeeAsync(Guid employeeId, int? year = null, int? month = null);
}
