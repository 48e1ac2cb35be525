using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Service interface for Department operations
/// </summary>
public interface IDepartmentService
{
    /// <summary>
    /// The Result wraps a nullable DTO, so a miss can come back as a successful result with no
    /// value.
    /// </summary>
    Task<Result<DepartmentDto?>> GetByIdAsync(Guid id);
    Task<Result<DepartmentDto?>> GetByCodeAsync(string code);
    Task<Result<List<DepartmentDto>>> GetAllAsync();
    /// <summary>
    /// Tree of nested departments, unlike the flat list from GetAllAsync.
    /// </summary>
    Task<Result<List<DepartmentTreeDto>>> GetHierarchyAsync();
    Task<Result<List<DepartmentSelectDto>>> GetForSelectAsync();
    Task<Result<DepartmentDto>> CreateAsync(CreateDepartmentDto dto);
    Task<Result<DepartmentDto>> UpdateAsync(UpdateDepartmentDto dto);
    Task<Result<bool>> DeleteAsync(Guid id);
    Task<Result<List<EmployeeListDto>>> GetEmployeesAsync(Guid departmentId);

    /// <summary>
    /// Replaces department membership: sets each listed employee's department and ends the roster for anyone else in this department.
    /// </summary>
    Task<Result<List<EmployeeListDto>>> SyncMembersAsync(Guid departmentId, IReadOnlyList<Guid> employeeIds);
    Task<Result<List<DepartmentDto>>> GetChildrenAsync(Guid parentId);
}
