/*
 * Declares the performance goal use cases. Each one returns a Result, so a caller checks for
 * success before reading the goal DTO, list page or delete flag.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Performance;

namespace HRSystem.Application.Interfaces;

public interface IPerformanceGoalService
{
    /// <summary>
    /// The creating employee's id is passed separately from the DTO.
    /// </summary>
    Task<Result<PerformanceGoalDto>> CreateGoalAsync(CreatePerformanceGoalDto dto, Guid createdByEmployeeId);
    Task<Result<PerformanceGoalDto>> GetGoalByIdAsync(Guid id);
    Task<Result<PerformanceGoalDto>> UpdateGoalAsync(Guid id, UpdatePerformanceGoalDto dto);
    Task<Result<bool>> DeleteGoalAsync(Guid id);
    Task<Result<PagedResult<PerformanceGoalListDto>>> GetGoalsPagedAsync(PerformanceGoalFilterDto filter);
    /// <summary>
    /// Progress is a plain int, given alongside the goal id.
    /// </summary>
    Task<Result<PerformanceGoalDto>> UpdateProgressAsync(Guid id, int progress);
}
