/*
 * Reads an employee's compensation changes without tracking, with Employee loaded. Rows come
 * newest effective date first, with CreatedAt breaking ties. Both public methods share ByEmployee,
 * so the latest change is simply the first row of the full history.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Salary change history per employee, newest first, with the employee.
/// </summary>
public class CompensationChangeRepository : Repository<CompensationChange>, ICompensationChangeRepository
{
    public CompensationChangeRepository(TenantDbContext context) : base(context) { }

    private IQueryable<CompensationChange> ByEmployee(Guid employeeId) => Set.AsNoTracking()
        .Include(c => c.Employee)
        .Where(c => c.EmployeeId == employeeId)
        .OrderByDescending(c => c.EffectiveDate).ThenByDescending(c => c.CreatedAt);

    public Task<List<CompensationChange>> GetByEmployeeAsync(Guid employeeId) => ByEmployee(employeeId).ToListAsync();

    public Task<CompensationChange?> GetLatestByEmployeeAsync(Guid employeeId) => ByEmployee(employeeId).FirstOrDefaultAsync();
}
