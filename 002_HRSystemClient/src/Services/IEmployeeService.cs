/*
 * Employee calls for the client: paged filtered lists, single records, statistics, select lists
 * for employees, departments and positions, roles, and writes such as create, update, status
 * change, termination, department assignment and finalize. It also supplies detail panel data,
 * namely direct reports, search, compensation history, and the next employee code. Most results
 * are nullable, so callers must handle null.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Client.ViewModels;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.Services;

public interface IEmployeeService
{
    Task<PagedResult<EmployeeListDto>?> GetEmployeesAsync(EmployeeFilterDto filter);
    Task<EmployeeDto?> GetEmployeeByIdAsync(Guid id);
    Task<EmployeeStatisticsDto?> GetStatisticsAsync();
    Task<List<EmployeeSelectDto>?> GetEmployeesForSelectAsync();
    Task<List<EmployeeSelectDto>?> GetEmployeesForSelectByDepartmentAsync(Guid departmentId);
    Task<List<DepartmentSelectDto>?> GetDepartmentsForSelectAsync();
    Task<List<DepartmentDto>?> GetAllDepartmentsAsync();
    Task<List<PositionSelectDto>?> GetPositionsForSelectAsync();
    Task<List<PositionSelectDto>?> GetPositionsByDepartmentAsync(Guid departmentId);
    /// <summary>
    /// departmentId is optional, so a position can be created without a department.
    /// </summary>
    Task<PositionSelectDto?> CreatePositionAsync(string title, Guid? departmentId = null);

    // Roles
    Task<List<RoleDto>?> GetRolesAsync();

    // Write operations
    Task<EmployeeDto?> CreateEmployeeAsync(CreateEmployeeDto dto);
    Task<EmployeeDto?> UpdateEmployeeAsync(Guid id, UpdateEmployeeDto dto);
    /// <summary>
    /// A null departmentId is accepted, and the call returns no value.
    /// </summary>
    Task AssignEmployeeToDepartmentAsync(Guid employeeId, Guid? departmentId);
    Task<bool> DeleteEmployeeAsync(Guid id);
    Task<EmployeeDto?> UpdateEmployeeStatusAsync(Guid id, EmploymentStatus status);
    Task<EmployeeDto?> TerminateEmployeeAsync(Guid id, DateOnly terminationDate, string? reason);

    // Detail panel aggregates
    Task<List<EmployeeListDto>?> GetDirectReportsAsync(Guid managerId);
    /// <summary>
    /// Returns a bool instead of the updated employee.
    /// </summary>
    Task<bool> FinalizeEmployeeAsync(Guid employeeId, FinalizeEmployeeDto dto);
    Task<List<EmployeeListDto>?> SearchEmployeesAsync(string term);
    Task<List<CompensationChangeDto>?> GetCompensationHistoryAsync(Guid employeeId);
    Task<string?> GetNextEmployeeCodeAsync();
}
