/*
 * Role management operations wrapped in Result, giving callers either data or an error; updates
 * reuse CreateRoleDto, and permissions are assigned through their own DTO.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Interfaces;

public interface IRoleService
{
    Task<Result<List<RoleDto>>> GetAllAsync();
    Task<Result<RoleDto>> GetByIdAsync(Guid id);
    Task<Result<RoleDto>> CreateAsync(CreateRoleDto dto);
    Task<Result<RoleDto>> UpdateAsync(Guid id, CreateRoleDto dto);
    Task<Result<bool>> DeleteAsync(Guid id);
    Task<Result<RoleDto>> AssignPermissionsAsync(Guid roleId, AssignPermissionsDto dto);
}
