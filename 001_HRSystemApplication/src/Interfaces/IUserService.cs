/*
 * User account management returning Result: admin operations by id or DTO, self-service operations
 * keyed by the caller's user id, unlocking and activation toggles, a bulk reset of all passwords
 * to a test default, and paged employee access listing with role assignment.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Interfaces;

public interface IUserService
{
    Task<Result<UserDetailsDto>> GetByIdAsync(Guid id);
    Task<Result<PagedResult<UserListDto>>> GetPagedAsync(UserFilterDto filter);
    Task<Result<UserDetailsDto>> CreateAsync(CreateUserDto dto);
    Task<Result<UserDetailsDto>> UpdateAsync(UpdateUserDto dto);
    Task<Result<bool>> DeleteAsync(Guid id);
    Task<Result<bool>> ChangePasswordAsync(ChangePasswordDto dto);
    /// <summary>
    /// Self-service methods take the user id as a separate argument alongside their DTOs.
    /// </summary>
    Task<Result<bool>> ChangeOwnPasswordAsync(Guid userId, ChangeMyPasswordDto dto);
    Task<Result<DeleteMyAccountResponseDto>> DeleteOwnAccountAsync(Guid userId, DeleteMyAccountDto dto);
    Task<Result<UserDetailsDto>> UpdateMyAccountAsync(Guid userId, UpdateMyAccountDto dto);
    Task<Result<bool>> UnlockAccountAsync(Guid userId);
    Task<Result<bool>> SetActiveStatusAsync(Guid userId, bool isActive);
    /// <summary>
    /// Takes no arguments and reports the outcome through a result DTO rather than a plain count.
    /// </summary>
    Task<Result<ResetAllPasswordsResultDto>> ResetAllPasswordsToTestDefaultAsync();

    Task<Result<PagedResult<EmployeeAccessDto>>> GetEmployeeAccessPagedAsync(EmployeeAccessFilterDto filter);
    Task<Result<AssignEmployeeRolesResultDto>> AssignRolesToEmployeeAsync(Guid employeeId, AssignEmployeeRolesDto dto);
}
