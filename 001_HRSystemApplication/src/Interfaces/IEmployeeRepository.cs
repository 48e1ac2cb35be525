using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Repository interface for Employee operations
/// </summary>
public interface IEmployeeRepository : IRepository<Employee>
{
    /// <summary>
    /// Direct-hire / interview-invited applicants for picker dialogs (e.g. direct hire flow).
    /// Excludes <see cref="EmploymentStatus.ApplicationSubmitted"/> and other statuses that must not be hired.
    /// When <paramref name="requireInterviewEligibleStatus"/> is false, skips the status filter (e.g. dropdown options lookup).
    /// </summary>
    Task<List<Employee>> GetByIdsAsync(
        IReadOnlyCollection<Guid> ids,
        bool requireInterviewEligibleStatus = true);
    Task<Employee?> GetByEmailAsync(string email);
    Task<Employee?> GetByCodeAsync(string code);
    Task<Employee?> GetWithDetailsAsync(Guid id);
    Task<List<Employee>> GetByDepartmentAsync(Guid departmentId);
    Task<List<Employee>> GetByPositionAsync(Guid positionId);
    Task<List<Employee>> GetDirectReportsAsync(Guid managerId);
    Task<List<Employee>> GetByStatusAsync(EmploymentStatus status);
    /// <summary>
    /// Paging and filters come from the filter DTO; the service returns these as list DTOs.
    /// </summary>
    Task<PagedResult<Employee>> GetPagedAsync(EmployeeFilterDto filter);
    /// <summary>
    /// Result count is capped, at 20 by default.
    /// </summary>
    Task<List<Employee>> SearchAsync(string searchTerm, int limit = 20);
    /// <summary>
    /// excludeId keeps the employee being edited out of the duplicate check; CodeExistsAsync below
    /// follows the same rule.
    /// </summary>
    Task<bool> EmailExistsAsync(string email, Guid? excludeId = null);
    Task<bool> CodeExistsAsync(string code, Guid? excludeId = null);
    Task<List<Employee>> GetForSelectAsync();
    Task<List<Employee>> GetActiveForLeaveBalancesAsync(string? searchTerm, Guid? departmentId);
    /// <summary>
    /// Keyed by status; read with TryGetValue rather than assuming every status has an entry.
    /// </summary>
    Task<Dictionary<EmploymentStatus, int>> GetCountByStatusAsync();
    Task<Dictionary<Guid, int>> GetCountByDepartmentAsync();
    Task<Dictionary<EmploymentType, int>> GetCountByEmploymentTypeAsync();

    /// <summary>Active employees with <see cref="Employee.WorkShift"/> loaded (raw attendance list).</summary>
    Task<List<Employee>> GetActiveWithWorkShiftAsync();

    /// <summary>Generates the next employee code in format EMP-0001, EMP-0002, etc.</summary>
    Task<string> GetNextEmployeeCodeAsync();

    /// <summary>Counts employees with Active status in the current tenant.</summary>
    Task<int> GetActiveCountAsync();
}
