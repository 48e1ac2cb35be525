using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Repository interface for Department operations
/// </summary>
public interface IDepartmentRepository : IRepository<Department>
{
    Task<Department?> GetByCodeAsync(string code);
    Task<List<Department>> GetRootDepartmentsAsync();
    Task<List<Department>> GetChildrenAsync(Guid parentId);
    Task<Department?> GetWithChildrenAsync(Guid id);
    Task<List<Department>> GetAllWithEmployeeCountAsync();
    Task<List<Department>> GetActiveAsync();
    /// <summary>
    /// excludeId lets an edit skip the department being changed, so its own code does not count as
    /// a clash.
    /// </summary>
    Task<bool> CodeExistsAsync(string code, Guid? excludeId = null);
    Task<List<Department>> GetForSelectAsync();

    /// <summary>
    /// Get departments where specified employee is the manager
    /// </summary>
    Task<List<Department>> GetByManagerIdAsync(Guid managerId);

    /// <summary>
    /// Keyed by the manager's employee id, the same key GetByManagerIdAsync takes.
    /// </summary>
    Task ClearManagerLinksAsync(Guid managerId);
}
