/*
 * Declares two calls: a filtered, paged list of employee access rows, and assigning a read-only
 * list of role ids to one employee.
 */
using System.Net.Http.Json;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Client.Services;

public interface IUserManagementService
{
    Task<PagedResult<EmployeeAccessDto>?> GetEmployeeAccessAsync(EmployeeAccessFilterDto filter);

    Task<AssignEmployeeRolesResultDto?> AssignRolesToEmployeeAsync(Guid employeeId, IReadOnlyList<Guid> roleIds);
}
