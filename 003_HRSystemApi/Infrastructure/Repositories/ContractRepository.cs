/*
 * Reads and adjusts employment contracts. The Detailed query loads the employee and the contract
 * document; list reads add AsNoTracking, while GetWithDetailsAsync and the Current-tracked lookup
 * return tracked entities for editing. ClearPreviousContractReferenceAsync unlinks successor
 * contracts from a given contract.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Employment contracts; reads for display come with the employee and the contract document.
/// </summary>
public class ContractRepository : Repository<Contract>, IContractRepository
{
    public ContractRepository(TenantDbContext context) : base(context) { }

    /// <summary>
    /// Detailed is tracked; methods that only display results add AsNoTracking themselves.
    /// </summary>
    private IQueryable<Contract> Detailed => Set.Include(c => c.Employee).Include(c => c.Document);

    /// <summary>
    /// Sorting IsCurrent descending puts current contracts before past ones.
    /// </summary>
    public Task<List<Contract>> GetByEmployeeAsync(Guid employeeId) =>
        Detailed.AsNoTracking()
            .Where(c => c.EmployeeId == employeeId)
            .OrderByDescending(c => c.IsCurrent).ThenByDescending(c => c.StartDate).ThenByDescending(c => c.CreatedAt)
            .ToListAsync();

    public Task<Contract?> GetCurrentByEmployeeAsync(Guid employeeId) =>
        Detailed.AsNoTracking()
            .Where(c => c.EmployeeId == employeeId && c.IsCurrent)
            .OrderByDescending(c => c.StartDate).ThenByDescending(c => c.CreatedAt)
            .FirstOrDefaultAsync();

    /// <summary>
    /// Returns every row still flagged current, tracked and without includes, so a caller can
    /// change the flag and save.
    /// </summary>
    public Task<List<Contract>> GetCurrentTrackedByEmployeeAsync(Guid employeeId) =>
        Set.Where(c => c.EmployeeId == employeeId && c.IsCurrent).ToListAsync();

    public Task<Contract?> GetWithDetailsAsync(Guid id) => Detailed.FirstOrDefaultAsync(c => c.Id == id);

    /// <summary>
    /// At most one contract per employee: the latest, should more than one still be flagged current.
    /// </summary>
    public async Task<List<Contract>> GetCurrentContractsForEmployeesAsync(IEnumerable<Guid> employeeIds, CancellationToken cancellationToken = default)
    {
        // Current contracts are filtered in the database; the latest per employee is picked in
        // memory. Employees with no current contract are absent from the result.
        var ids = employeeIds.Distinct().ToList();
        var contracts = await Set.AsNoTracking()
            .Where(c => c.IsCurrent && ids.Contains(c.EmployeeId))
            .ToListAsync(cancellationToken);
        return contracts
            .GroupBy(c => c.EmployeeId)
            .Select(g => g.OrderByDescending(c => c.StartDate).ThenByDescending(c => c.CreatedAt).First())
            .ToList();
    }

    /// <summary>
    /// Sets PreviousContractId to null on every contract that points at the given one. It does not
    /// save when there are none.
    /// </summary>
    public async Task ClearPreviousContractReferenceAsync(Guid previousContractId, CancellationToken cancellationToken = default)
    {
        var successors = await Set.Where(c => c.PreviousContractId == previousContractId).ToListAsync(cancellationToken);
        if (successors.Count == 0)
            return;
        foreach (var contract in successors)
            contract.PreviousContractId = null;
        await Context.SaveChangesAsync(cancellationToken);
    }
}
