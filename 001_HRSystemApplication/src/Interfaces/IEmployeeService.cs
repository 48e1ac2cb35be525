using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Service interface for Employee operations
/// </summary>
public interface IEmployeeService
{
    /// <summary>
    /// A successful Result can hold a null DTO, as with the code and email lookups.
    /// </summary>
    Task<Result<EmployeeDto?>> GetByIdAsync(Guid id);
    Task<Result<EmployeeDto?>> GetByCodeAsync(string code);
    Task<Result<EmployeeDto?>> GetByEmailAsync(string email);
    /// <summary>
    /// Paging and filters come from the DTO; items come back in the smaller list shape.
    /// </summary>
    Task<Result<PagedResult<EmployeeListDto>>> GetPagedAsync(EmployeeFilterDto filter);
    Task<Result<List<EmployeeListDto>>> GetAllAsync();
    Task<Result<List<EmployeeListDto>>> GetByDepartmentAsync(Guid departmentId);
    Task<Result<List<EmployeeListDto>>> GetByPositionAsync(Guid positionId);
    Task<Result<List<EmployeeListDto>>> GetDirectReportsAsync(Guid managerId);
    Task<Result<List<EmployeeListDto>>> SearchAsync(string searchTerm);
    Task<Result<List<EmployeeSelectDto>>> GetForSelectAsync();
    /// <summary>
    /// Picker entries for one department only; GetForSelectAsync covers all departments.
    /// </summary>
    Task<Result<List<EmployeeSelectDto>>> GetForSelectByDepartmentAsync(Guid departmentId);
    Task<Result<EmployeeDto>> CreateAsync(CreateEmployeeDto dto);
    Task<Result<EmployeeDto>> UpdateAsync(UpdateEmployeeDto dto);
    Task<Result<bool>> AssignToDepartmentAsync(Guid employeeId, Guid? departmentId);

    /// <summary>
    /// Apply self-service profile edits through the strict <see cref="UpdateMyProfileDto"/>
    /// allow-list. Should be called from the <c>Employee</c> endpoint group so that
    /// unrelated <see cref="UpdateEmployeeDto"/> fields (status, salary, contract window,
    /// reporting lines, bank/personalId encryption inputs) cannot leak through.
    /// </summary>
    /// <param name="employeeId">Resolved from the caller's UserPrincipal.</param>
    /// <param name="dto">The strict self-edit shape.</param>
    /// <param name="allowExtendedUpdate">Caller has	<c>users.update</c> (HR); allows employee
    /// address and personal contact fields to be applied alongside the self-edit list.</param>
    Task<Result<EmployeeDto>> UpdateMyProfileAsync(Guid employeeId, UpdateMyProfileDto dto, bool allowExtendedUpdate = false);
    /// <summary>
    /// Takes a URL string, not image bytes.
    /// </summary>
    Task<Result<EmployeeDto>> UpdateProfilePictureAsync(Guid employeeId, string profilePictureUrl);
    Task<Result<bool>> DeleteAsync(Guid id);
    Task<Result<EmployeeDto>> UpdateStatusAsync(Guid id, EmploymentStatus status);
    /// <summary>
    /// Termination requires a date and a reason, while UpdateStatusAsync changes status without
    /// either.
    /// </summary>
    Task<Result<EmployeeDto>> TerminateAsync(Guid id, DateOnly terminationDate, string reason);
    Task<Result<EmployeeStatisticsDto>> GetStatisticsAsync();
    Task<Result<bool>> FinalizeAsync(Guid employeeId, FinalizeEmployeeDto dto);
    Task<Result<List<CompensationChangeDto>>> GetCompensationHistoryAsync(Guid employeeId);

    /// <summary>Get the next auto-generated employee code without persisting it.</summary>
    Task<Result<string>> GetNextEmployeeCodeAsync();
}
