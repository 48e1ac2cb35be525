/*
 * Department calls: select lists, full lists, single lookups, members, and create, update and
 * delete.
 */
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

public interface IDepartmentService
{
    Task<List<DepartmentSelectDto>?> GetDepartmentsForSelectAsync();
    Task<List<DepartmentDto>?> GetAllDepartmentsAsync();
    Task<DepartmentDto?> GetDepartmentByIdAsync(Guid id);
    Task<List<EmployeeListDto>?> GetDepartmentEmployeesAsync(Guid id);
    /// <summary>
    /// Takes a department id and a read-only list of employee ids, and returns a nullable list of
    /// employees.
    /// </summary>
    Task<List<EmployeeListDto>?> SyncDepartmentMembersAsync(
        Guid departmentId,
        IReadOnlyList<Guid> employeeIds);
    Task<DepartmentDto?> CreateDepartmentAsync(CreateDepartmentDto dto);
    Task<DepartmentDto?> UpdateDepartmentAsync(UpdateDepartmentDto dto);
    Task<bool> DeleteDepartmentAsync(Guid id);
}
