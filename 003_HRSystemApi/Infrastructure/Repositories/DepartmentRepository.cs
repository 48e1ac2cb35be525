/*
 * Reads and updates departments. The tracked Detailed query loads the parent, the manager and the
 * employees; list methods order by SortOrder, then Name. GetActiveAsync and GetByManagerIdAsync
 * skip the includes. ClearManagerLinksAsync detaches a manager from every department they run.
 */
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Departments, read with their parent, manager and employees so callers can name and count them.
/// </summary>
public class DepartmentRepository : Repository<Department>, IDepartmentRepository
{
    public DepartmentRepository(TenantDbContext context) : base(context) { }

    /// <summary>
    /// Tracked. Loading Employees lets callers count staff from the collection.
    /// </summary>
    private IQueryable<Department> Detailed => Set
        .Include(d => d.ParentDepartment)
        .Include(d => d.Manager)
        .Include(d => d.Employees);

    public override Task<Department?> GetByIdAsync(Guid id) => Detailed.FirstOrDefaultAsync(d => d.Id == id);

    public Task<Department?> GetByCodeAsync(string code) => Detailed.FirstOrDefaultAsync(d => d.Code == code);

    public Task<List<Department>> GetRootDepartmentsAsync() =>
        Ordered(Detailed.Where(d => d.ParentDepartmentId == null)).ToListAsync();

    public Task<List<Department>> GetChildrenAsync(Guid parentId) =>
        Ordered(Detailed.Where(d => d.ParentDepartmentId == parentId)).ToListAsync();

    /// <summary>
    /// Same as GetByIdAsync, but also loads ChildDepartments.
    /// </summary>
    public Task<Department?> GetWithChildrenAsync(Guid id) =>
        Detailed.Include(d => d.ChildDepartments).FirstOrDefaultAsync(d => d.Id == id);

    public Task<List<Department>> GetAllWithEmployeeCountAsync() => Ordered(Detailed).ToListAsync();

    public Task<List<Department>> GetActiveAsync() => Ordered(Set.Where(d => d.IsActive)).ToListAsync();

    /// <summary>
    /// excludeId keeps an edited department from clashing with its own code.
    /// </summary>
    public Task<bool> CodeExistsAsync(string code, Guid? excludeId = null) =>
        Set.AnyAsync(d => d.Code == code && (excludeId == null || d.Id != excludeId));

    /// <summary>
    /// Loads every department into the context so each active one has its whole parent chain for GetFullPath.
    /// </summary>
    public async Task<List<Department>> GetForSelectAsync()
    {
        // Inactive departments are loaded too, because an active department's parent may be
        // inactive. The rows stay tracked, so EF links each ParentDepartment across the whole set
        // before the active ones are filtered and sorted in memory.
        var all = await Set.ToListAsync();
        return all.Where(d => d.IsActive).OrderBy(d => d.SortOrder).ThenBy(d => d.Name).ToList();
    }

    public Task<List<Department>> GetByManagerIdAsync(Guid managerId) =>
        Ordered(Set.Where(d => d.ManagerId == managerId)).ToListAsync();

    /// <summary>
    /// Nulls ManagerId on every department the manager runs and saves once; it skips the save when
    /// there are none.
    /// </summary>
    public async Task ClearManagerLinksAsync(Guid managerId)
    {
        var departments = await Set.Where(d => d.ManagerId == managerId).ToListAsync();
        if (departments.Count == 0)
            return;
        foreach (var department in departments)
            department.ManagerId = null;
        await Context.SaveChangesAsync();
    }

    /// <summary>
    /// Name breaks ties between equal SortOrder values.
    /// </summary>
    private static IOrderedQueryable<Department> Ordered(IQueryable<Department> query) =>
        query.OrderBy(d => d.SortOrder).ThenBy(d => d.Name);
}
