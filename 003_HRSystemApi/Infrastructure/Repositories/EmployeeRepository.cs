/*
 * Reads and checks employees. Detailed is tracked and loads department, position, manager, work
 * shift and user for single-record reads and edits. Listed is untracked and loads department and
 * position for lists, which sort by first name, last name, then Id. The status arrays define the
 * employed, selectable and hireable sets used by the list helpers. Searches split the term into
 * words that must all match. GetNextEmployeeCodeAsync derives the next "EMP-" code from the codes
 * already stored.
 */
using System.Linq.Expressions;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using HRSystem.Infrastructure.Services;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Employees; single reads come tracked with department, position, manager, work shift and login, lists with department and position.
/// </summary>
public class EmployeeRepository : Repository<Employee>, IEmployeeRepository
{
    /// <summary>
    /// These statuses count as currently employed, together with IsActive, in Employed.
    /// </summary>
    private static readonly EmploymentStatus[] EmployedStatuses =
        { EmploymentStatus.Active, EmploymentStatus.Probation, EmploymentStatus.OnLeave };

    /// <summary>
    /// GetForSelectAsync drops these statuses from pick lists.
    /// </summary>
    private static readonly EmploymentStatus[] NotSelectableStatuses =
        { EmploymentStatus.Terminated, EmploymentStatus.Resigned, EmploymentStatus.ApplicationSubmitted };

    /// <summary>
    /// GetByIdsAsync drops these statuses unless requireInterviewEligibleStatus is false.
    /// </summary>
    private static readonly EmploymentStatus[] NotHireableStatuses =
        { EmploymentStatus.ApplicationSubmitted, EmploymentStatus.UserOnly };

    public EmployeeRepository(TenantDbContext context) : base(context) { }

    private IQueryable<Employee> Detailed => Set
        .Include(e => e.Department)
        .Include(e => e.Position)
        .Include(e => e.Manager)
        .Include(e => e.WorkShift)
        .Include(e => e.User);

    private IQueryable<Employee> Listed => Set.AsNoTracking()
        .Include(e => e.Department)
        .Include(e => e.Position);

    public override Task<Employee?> GetByIdAsync(Guid id) => Detailed.FirstOrDefaultAsync(e => e.Id == id);

    public override Task<List<Employee>> GetAllAsync() => ByName(Listed).ToListAsync();

    /// <summary>
    /// Ids with no matching row are simply missing from the result; no error is raised.
    /// </summary>
    public Task<List<Employee>> GetByIdsAsync(IReadOnlyCollection<Guid> ids, bool requireInterviewEligibleStatus = true)
    {
        var query = Listed.Where(e => ids.Contains(e.Id));
        if (requireInterviewEligibleStatus)
            query = query.Where(e => !NotHireableStatuses.Contains(e.EmploymentStatus));
        return ByName(query).ToListAsync();
    }

    public Task<Employee?> GetByEmailAsync(string email) => Detailed.FirstOrDefaultAsync(e => e.Email == email);

    public Task<Employee?> GetByCodeAsync(string code) => Detailed.FirstOrDefaultAsync(e => e.EmployeeCode == code);

    public Task<Employee?> GetWithDetailsAsync(Guid id) => Detailed.FirstOrDefaultAsync(e => e.Id == id);

    public Task<List<Employee>> GetByDepartmentAsync(Guid departmentId) =>
        ByName(Listed.Where(e => e.DepartmentId == departmentId)).ToListAsync();

    public Task<List<Employee>> GetByPositionAsync(Guid positionId) =>
        ByName(Listed.Where(e => e.PositionId == positionId)).ToListAsync();

    public Task<List<Employee>> GetDirectReportsAsync(Guid managerId) =>
        ByName(Listed.Where(e => e.ManagerId == managerId)).ToListAsync();

    public Task<List<Employee>> GetByStatusAsync(EmploymentStatus status) =>
        ByName(Listed.Where(e => e.EmploymentStatus == status)).ToListAsync();

    /// <summary>
    /// The search runs first; every filter after it must also hold. HireDateFrom and HireDateTo are
    /// inclusive.
    /// </summary>
    public async Task<PagedResult<Employee>> GetPagedAsync(EmployeeFilterDto filter)
    {
        var query = Search(Listed, filter.SearchTerm);
        if (filter.DepartmentId.HasValue)
            query = query.Where(e => e.DepartmentId == filter.DepartmentId.Value);
        if (filter.PositionId.HasValue)
            query = query.Where(e => e.PositionId == filter.PositionId.Value);
        if (filter.EmploymentStatus.HasValue)
            query = query.Where(e => e.EmploymentStatus == filter.EmploymentStatus.Value);
        if (filter.EmploymentType.HasValue)
            query = query.Where(e => e.EmploymentType == filter.EmploymentType.Value);
        if (filter.HireDateFrom.HasValue)
            query = query.Where(e => e.HireDate >= filter.HireDateFrom.Value);
        if (filter.HireDateTo.HasValue)
            query = query.Where(e => e.HireDate <= filter.HireDateTo.Value);
        if (filter.IsActive.HasValue)
            query = query.Where(e => e.IsActive == filter.IsActive.Value);

        return await Sort(query, filter.SortBy, filter.SortDescending).ToPagedResultAsync(filter.Page, filter.PageSize);
    }

    public Task<List<Employee>> SearchAsync(string searchTerm, int limit = 20) =>
        ByName(Search(Listed, searchTerm)).Take(limit).ToListAsync();

    public Task<bool> EmailExistsAsync(string email, Guid? excludeId = null) =>
        Set.AnyAsync(e => e.Email == email && (excludeId == null || e.Id != excludeId));

    public Task<bool> CodeExistsAsync(string code, Guid? excludeId = null) =>
        Set.AnyAsync(e => e.EmployeeCode == code && (excludeId == null || e.Id != excludeId));

    /// <summary>
    /// Only active employees whose status is not in NotSelectableStatuses.
    /// </summary>
    public Task<List<Employee>> GetForSelectAsync() =>
        ByName(Listed.Where(e => e.IsActive && !NotSelectableStatuses.Contains(e.EmploymentStatus))).ToListAsync();

    /// <summary>
    /// Limited to employed staff, then the search, then the optional department.
    /// </summary>
    public Task<List<Employee>> GetActiveForLeaveBalancesAsync(string? searchTerm, Guid? departmentId)
    {
        var query = Search(Employed(Listed), searchTerm);
        if (departmentId.HasValue)
            query = query.Where(e => e.DepartmentId == departmentId.Value);
        return ByName(query).ToListAsync();
    }

    public Task<Dictionary<EmploymentStatus, int>> GetCountByStatusAsync() =>
        Set.GroupBy(e => e.EmploymentStatus)
            .Select(g => new { Status = g.Key, Count = g.Count() })
            .ToDictionaryAsync(x => x.Status, x => x.Count);

    /// <summary>
    /// Employees without a department are left out instead of being grouped under a null key.
    /// </summary>
    public Task<Dictionary<Guid, int>> GetCountByDepartmentAsync() =>
        Set.Where(e => e.DepartmentId != null)
            .GroupBy(e => e.DepartmentId!.Value)
            .Select(g => new { DepartmentId = g.Key, Count = g.Count() })
            .ToDictionaryAsync(x => x.DepartmentId, x => x.Count);

    public Task<Dictionary<EmploymentType, int>> GetCountByEmploymentTypeAsync() =>
        Set.GroupBy(e => e.EmploymentType)
            .Select(g => new { Type = g.Key, Count = g.Count() })
            .ToDictionaryAsync(x => x.Type, x => x.Count);

    public Task<List<Employee>> GetActiveWithWorkShiftAsync() =>
        ByName(Employed(Listed).Include(e => e.WorkShift)).ToListAsync();

    /// <summary>
    /// The number after "EMP-" is parsed from each code, and a suffix that does not parse counts as
    /// 0. Example: EMP-0007, EMP-0012 and EMP-ABC give 7, 12 and 0, so the next code is EMP-0013.
    /// With no such codes the result is EMP-0001. D4 pads to at least four digits, so 9999 is
    /// followed by EMP-10000.
    /// </summary>
    public async Task<string> GetNextEmployeeCodeAsync()
    {
        const string prefix = "EMP-";
        var codes = await Set.Where(e => e.EmployeeCode.StartsWith(prefix))
            .Select(e => e.EmployeeCode)
            .ToListAsync();
        var highest = codes
            .Select(c => int.TryParse(c[prefix.Length..], out var n) ? n : 0)
            .DefaultIfEmpty(0)
            .Max();
        return $"{prefix}{highest + 1:D4}";
    }

    public Task<int> GetActiveCountAsync() => EmployeeCounting.Active(Set).CountAsync();

    private static IQueryable<Employee> Employed(IQueryable<Employee> query) =>
        query.Where(e => e.IsActive && EmployedStatuses.Contains(e.EmploymentStatus));

    /// <summary>
    /// Splits on spaces, and each word adds its own Where, so every word must match at least one
    /// field. Example: "ann smith" needs "ann" somewhere and "smith" somewhere. Each loop pass
    /// captures its own word, so every filter keeps its own word.
    /// </summary>
    private static IQueryable<Employee> Search(IQueryable<Employee> query, string? searchTerm)
    {
        if (string.IsNullOrWhiteSpace(searchTerm))
            return query;
        foreach (var word in searchTerm.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            query = query.Where(e => e.FirstName.Contains(word) || e.LastName.Contains(word)
                || (e.MiddleName != null && e.MiddleName.Contains(word))
                || e.Email.Contains(word) || e.EmployeeCode.Contains(word));
        return query;
    }

    /// <summary>
    /// Id makes rows with the same name sort the same way on every call.
    /// </summary>
    private static IOrderedQueryable<Employee> ByName(IQueryable<Employee> query) =>
        query.OrderBy(e => e.FirstName).ThenBy(e => e.LastName).ThenBy(e => e.Id);

    /// <summary>
    /// A null or unknown key sorts by first name. Ties then fall to first and last name in the
    /// requested direction, and last to Id ascending. Example: "Department" descending orders by
    /// department name descending, then FirstName and LastName descending, then Id ascending.
    /// </summary>
    private static IQueryable<Employee> Sort(IQueryable<Employee> query, string? sortBy, bool descending)
    {
        var sorted = sortBy?.ToLowerInvariant() switch
        {
            "firstname" => Order(query, e => e.FirstName, descending),
            "lastname" => Order(query, e => e.LastName, descending),
            "email" => Order(query, e => e.Email, descending),
            "employeecode" or "code" => Order(query, e => e.EmployeeCode, descending),
            "department" or "departmentname" => Order(query, e => e.Department!.Name, descending),
            "position" or "positiontitle" => Order(query, e => e.Position!.Title, descending),
            "employmentstatus" or "status" => Order(query, e => e.EmploymentStatus, descending),
            "employmenttype" or "type" => Order(query, e => e.EmploymentType, descending),
            "hiredate" => Order(query, e => e.HireDate, descending),
            "createdat" => Order(query, e => e.CreatedAt, descending),
            _ => Order(query, e => e.FirstName, descending),
        };
        sorted = descending
            ? sorted.ThenByDescending(e => e.FirstName).ThenByDescending(e => e.LastName)
            : sorted.ThenBy(e => e.FirstName).ThenBy(e => e.LastName);
        return sorted.ThenBy(e => e.Id);
    }

    /// <summary>
    /// Applies the chosen key in the requested direction.
    /// </summary>
    private static IOrderedQueryable<Employee> Order<TKey>(IQueryable<Employee> query, Expression<Func<Employee, TKey>> key, bool descending) =>
        descending ? query.OrderByDescending(key) : query.OrderBy(key);
}
