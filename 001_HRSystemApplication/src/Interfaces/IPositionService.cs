/*
 * Exposes position reads, code generation and create, update and delete operations, each wrapped
 * in a Result. It also lists the employees holding a given position.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;

namespace HRSystem.Application.Interfaces;

public interface IPositionService
{
    Task<Result<PositionDto>> GetByIdAsync(Guid id);
    Task<Result<PositionDto>> GetByCodeAsync(string code);
    Task<Result<List<PositionDto>>> GetAllAsync();
    Task<Result<List<PositionDto>>> GetByDepartmentAsync(Guid departmentId);
    Task<Result<List<PositionSelectDto>>> GetForSelectAsync();
    /// <summary>
    /// Returns the next code as a string Result, in the same shape as the repository's
    /// GetNextPositionCodeAsync.
    /// </summary>
    Task<Result<string>> GetNextCodeAsync();
    Task<Result<PositionDto>> CreateAsync(CreatePositionDto dto);
    Task<Result<PositionDto>> UpdateAsync(UpdatePositionDto dto);
    Task<Result<bool>> DeleteAsync(Guid id);
    /// <summary>
    /// Returns employee list DTOs for one position id.
    /// </summary>
    Task<Result<List<EmployeeListDto>>> GetEmployeesAsync(Guid positionId);
}
