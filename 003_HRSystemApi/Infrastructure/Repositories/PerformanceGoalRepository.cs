/*
 * Reads performance goals with the goal's employee, that employee's department and position, and
 * the employee who assigned the goal. GetPagedAsync narrows Detailed by an optional search term
 * and filters before sorting and paging. None of the queries turn off tracking, so returned goals
 * can be edited and saved.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Performance;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Performance goals, read with their employee (department, position) and the assigning employee.
/// </summary>
public class PerformanceGoalRepository : Repository<PerformanceGoal>, IPerformanceGoalRepository
{
    public PerformanceGoalRepository(TenantDbContext context) : base(context) { }

    private IQueryable<PerformanceGoal> Detailed => Set
        .Include(g => g.Employee).ThenInclude(e => e!.Department)
        .Include(g => g.Employee).ThenInclude(e => e!.Position)
        .Include(g => g.AssignedByEmployee);

    public Task<PerformanceGoal?> GetDetailAsync(Guid id) => Detailed.FirstOrDefaultAsync(g => g.Id == id);

    public async Task<PagedResult<PerformanceGoal>> GetPagedAsync(PerformanceGoalFilterDto filter)
    {
        var query = Detailed;
        if (!string.IsNullOrWhiteSpace(filter.SearchTerm))
        {
            // SearchPattern turns the trimmed term into a contains pattern, and
            // SearchPattern.Escape is passed as the escape character of ILike, PostgreSQL's
            // case-insensitive LIKE.
            var pattern = SearchPattern.Contains(filter.SearchTerm.Trim());
            // The first-name-space-last-name concatenation lets a term that spans both names
            // match, such as a full first name followed by the start of the last name.
            query = query.Where(g => EF.Functions.ILike(g.Title, pattern, SearchPattern.Escape)
                || EF.Functions.ILike(g.Employee!.FirstName, pattern, SearchPattern.Escape)
                || EF.Functions.ILike(g.Employee!.LastName, pattern, SearchPattern.Escape)
                || EF.Functions.ILike(g.Employee!.FirstName + " " + g.Employee!.LastName, pattern, SearchPattern.Escape));
        }
        if (filter.EmployeeId.HasValue)
            query = query.Where(g => g.EmployeeId == filter.EmployeeId.Value);
        if (filter.DepartmentId.HasValue)
            query = query.Where(g => g.Employee!.DepartmentId == filter.DepartmentId.Value);
        if (filter.Status.HasValue)
            query = query.Where(g => g.Status == filter.Status.Value);
        if (filter.Category.HasValue)
            query = query.Where(g => g.Category == filter.Category.Value);
        // Both due-date bounds are inclusive, and either may be given alone.
        if (filter.DueDateFrom.HasValue)
            query = query.Where(g => g.DueDate >= filter.DueDateFrom.Value);
        if (filter.DueDateTo.HasValue)
            query = query.Where(g => g.DueDate <= filter.DueDateTo.Value);

        // Earliest due date first, with Title and Id as tie-breakers for stable pages.
        return await query.OrderBy(g => g.DueDate).ThenBy(g => g.Title).ThenBy(g => g.Id)
            .ToPagedResultAsync(filter.Page, filter.PageSize);
    }

    public Task<List<PerformanceGoal>> GetByEmployeeAsync(Guid employeeId) =>
        Detailed.Where(g => g.EmployeeId == employeeId)
            .OrderBy(g => g.DueDate).ThenBy(g => g.Title)
            .ToListAsync();

}
