/*
 * Reads review cycles and counts the employees a cycle for a department, or for all departments,
 * would cover. WithReviews loads the department and all reviews of each cycle for detail and
 * paging. The active list loads only the department, and the select list projects only Id and
 * Name.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Performance;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Performance review cycles, read with their department and reviews.
/// </summary>
public class PerformanceReviewCycleRepository : Repository<PerformanceReviewCycle>, IPerformanceReviewCycleRepository
{
    public PerformanceReviewCycleRepository(TenantDbContext context) : base(context) { }

    private IQueryable<PerformanceReviewCycle> WithReviews => Set.Include(c => c.Department).Include(c => c.Reviews);

    public Task<PerformanceReviewCycle?> GetWithReviewsAsync(Guid id) => WithReviews.FirstOrDefaultAsync(c => c.Id == id);

    public Task<PagedResult<PerformanceReviewCycle>> GetPagedAsync(int page, int pageSize) =>
        WithReviews.OrderByDescending(c => c.StartDate).ThenBy(c => c.Name).ThenBy(c => c.Id)
            .ToPagedResultAsync(page, pageSize);

    /// <summary>
    /// Active cycles only, the soonest to end first.
    /// </summary>
    public Task<List<PerformanceReviewCycle>> GetActiveCyclesAsync() =>
        Set.Include(c => c.Department)
            .Where(c => c.Status == ReviewCycleStatus.Active)
            .OrderBy(c => c.EndDate)
            .ToListAsync();

    public Task<List<PerformanceReviewCycleSelectDto>> GetCycleSelectListAsync() =>
        Set.OrderByDescending(c => c.StartDate).ThenBy(c => c.Name)
            .Select(c => new PerformanceReviewCycleSelectDto(c.Id, c.Name))
            .ToListAsync();

    public async Task<(int Count, List<string> DepartmentNames)> CountAffectedEmployeesAsync(Guid? departmentId)
    {
        // Only Active and Probation employees are counted; other employment statuses are left out.
        var employees = Context.Set<Employee>().Where(e =>
            e.EmploymentStatus == EmploymentStatus.Active || e.EmploymentStatus == EmploymentStatus.Probation);
        // Without a department id, every such employee in any department is counted.
        if (departmentId.HasValue)
            employees = employees.Where(e => e.DepartmentId == departmentId.Value);

        // Two queries share the same filter: the count includes employees without a department,
        // while the name list covers only those with one, so one name can stand for many
        // employees.
        var count = await employees.CountAsync();
        var departmentNames = await employees
            .Where(e => e.Department != null)
            .Select(e => e.Department!.Name)
            .Distinct()
            .OrderBy(n => n)
            .ToListAsync();
        return (count, departmentNames);
    }
}
