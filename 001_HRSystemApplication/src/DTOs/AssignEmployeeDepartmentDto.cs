/*
 * Carries an optional department identifier for assigning an employee's department.
 */
namespace HRSystem.Application.DTOs;

public record AssignEmployeeDepartmentDto(Guid? DepartmentId);
