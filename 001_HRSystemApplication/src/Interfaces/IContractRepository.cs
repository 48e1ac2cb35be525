using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Repository interface for Contract operations
/// </summary>
public interface IContractRepository : IRepository<Contract>
{
    Task<List<Contract>> GetByEmployeeAsync(Guid employeeId);
    /// <summary>
    /// May return null, since an employee can have no current contract.
    /// </summary>
    Task<Contract?> GetCurrentByEmployeeAsync(Guid employeeId);
    /// <summary>Current contracts with change-tracking (for mutations in one unit of work).</summary>
    Task<List<Contract>> GetCurrentTrackedByEmployeeAsync(Guid employeeId);
    Task<Contract?> GetWithDetailsAsync(Guid id);
    /// <summary>
    /// Batch lookup for many employees in one call, and it takes a cancellation token, unlike the
    /// single-employee lookups above.
    /// </summary>
    Task<List<Contract>> GetCurrentContractsForEmployeesAsync(IEnumerable<Guid> employeeIds, CancellationToken cancellationToken = default);
    Task ClearPreviousContractReferenceAsync(Guid previousContractId, CancellationToken cancellationToken = default);
}
