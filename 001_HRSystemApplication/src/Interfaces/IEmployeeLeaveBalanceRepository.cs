using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Per-employee, per-category, per-year leave balance ledger. Indexed on
/// (EmployeeId, Category, Year). Used by the leave service to gate submissions and
/// track running counters as leave moves through its lifecycle.
/// </summary>
public interface IEmployeeLeaveBalanceRepository
{
    /// <summary>
    /// Returns null when no ledger row exists yet; GetOrCreateAsync is the path that creates one.
    /// </summary>
    Task<EmployeeLeaveBalance?> GetAsync(
        Guid employeeId,
        LeaveCategory category,
        int year);

    /// <summary>
    /// Counter flow for a 3-day request: submitting adds 3 to Pending, approval moves those 3 to
    /// Used, and rejection or cancellation takes them off Pending instead. Reversing an approval
    /// takes 3 off Used. Each row is scoped to one year.
    /// </summary>
    Task<List<EmployeeLeaveBalance>> GetByEmployeeAsync(Guid employeeId, int year);

    /// <summary>
    /// Returns the existing ledger row or lazily creates one with the supplied entitlement.
    /// Race-tolerant: if a concurrent caller inserted the row first, we re-read and apply
    /// our entitlement on top of theirs.
    /// </summary>
    Task<EmployeeLeaveBalance> GetOrCreateAsync(
        Guid employeeId,
        LeaveCategory category,
        int year,
        decimal entitled,
        decimal carriedOver = 0m);

    /// <summary>Adds <paramref name="days"/> to the Pending counter for the (employee, category, year) row.</summary>
    Task IncrementPendingAsync(
        Guid employeeId,
        LeaveCategory category,
        int year,
        decimal days);

    /// <summary>Moves <paramref name="days"/> from Pending to Used (used when leave is Approved).</summary>
    Task ApprovePendingAsync(
        Guid employeeId,
        LeaveCategory category,
        int year,
        decimal days);

    /// <summary>Removes <paramref name="days"/> from Pending (used when leave is Rejected or Cancelled).</summary>
    Task DecrementPendingAsync(
        Guid employeeId,
        LeaveCategory category,
        int year,
        decimal days);

    /// <summary>Reverses an Approved leave (Used counter goes back down).</summary>
    Task DecrementUsedAsync(
        Guid employeeId,
        LeaveCategory category,
        int year,
        decimal days);

    /// <summary>Re-rolls the entitlement when the policy changes (admin-driven recompute).</summary>
    Task UpdateEntitledAsync(
        Guid employeeId,
        LeaveCategory category,
        int year,
        decimal entitled);
}
