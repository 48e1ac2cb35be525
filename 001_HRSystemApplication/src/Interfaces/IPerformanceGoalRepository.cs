/*
 * Declares data access for performance goals on top of the generic repository: a detail lookup by
 * id, a filtered page, and a list per employee.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Performance;
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

public interface IPerformanceGoalRepository : IRepository<PerformanceGoal>
{
    Task<PerformanceGoal?> GetDetailAsync(Guid id);
    Task<PagedResult<PerformanceGoal>> GetPagedAsync(PerformanceGoalFilterDto filter);
    Task<List<PerformanceGoal>> GetByEmployeeAsync(Guid employeeId);
}
