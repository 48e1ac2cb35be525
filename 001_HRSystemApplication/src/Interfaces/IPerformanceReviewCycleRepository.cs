using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Performance;
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

public interface IPerformanceReviewCycleRepository : IRepository<PerformanceReviewCycle>
{
    Task<PerformanceReviewCycle?> GetWithReviewsAsync(Guid id);
    Task<PagedResult<PerformanceReviewCycle>> GetPagedAsync(int page, int pageSize);
    Task<List<PerformanceReviewCycle>> GetActiveCyclesAsync();
    Task<List<PerformanceReviewCycleSelectDto>> GetCycleSelectListAsync();
    /// <summary>
    /// The count and the department names come back together, so a preview can show the total
    /// beside the departments it spans. departmentId may be null.
    /// </summary>
    Task<(int Count, List<string> DepartmentNames)> CountAffectedEmployeesAsync(Guid? departmentId);
}
