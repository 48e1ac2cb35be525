/*
 * Work shift CRUD returning Result, with its own query for active shifts; updates carry the id
 * inside their DTO, while single reads and deletes take it directly.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.WorkShift;

namespace HRSystem.Application.Interfaces;

public interface IWorkShiftService
{
    Task<Result<List<WorkShiftDto>>> GetAllAsync();
    Task<Result<List<WorkShiftDto>>> GetActiveAsync();
    Task<Result<WorkShiftDto>> GetByIdAsync(Guid id);
    Task<Result<WorkShiftDto>> CreateAsync(CreateWorkShiftDto dto);
    Task<Result<WorkShiftDto>> UpdateAsync(UpdateWorkShiftDto dto);
    Task<Result<bool>> DeleteAsync(Guid id);
}
