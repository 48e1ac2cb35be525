/*
 * Reads work shifts for the tenant database. Lists are no-tracking and load the employees so
 * callers can count them. Before a shift is removed, the code checks for employees whose current
 * shift is this one.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Work shifts; lists come with their employees so callers can count them.
/// </summary>
public class WorkShiftRepository : Repository<WorkShift>, IWorkShiftRepository
{
    public WorkShiftRepository(TenantDbContext context) : base(context) { }

    /// <summary>
    /// No-tracking, so shifts from these lists cannot be saved back.
    /// </summary>
    private IQueryable<WorkShift> WithEmployees => Set.AsNoTracking().Include(s => s.Employees);

    public override Task<List<WorkShift>> GetAllAsync() => WithEmployees.OrderBy(s => s.Name).ToListAsync();

    public Task<List<WorkShift>> GetActiveWithEmployeeCountAsync() =>
        WithEmployees.Where(s => s.IsActive).OrderBy(s => s.Name).ToListAsync();

    /// <summary>
    /// Checks the employee's own WorkShiftId; dated shift assignments are not looked at.
    /// </summary>
    public Task<bool> HasEmployeesAsync(Guid shiftId) =>
        Context.Set<Employee>().AnyAsync(e => e.WorkShiftId == shiftId);
}
