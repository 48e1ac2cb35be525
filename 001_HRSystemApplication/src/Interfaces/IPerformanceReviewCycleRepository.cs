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
    /// The count and the sample names come back together, so a preview can show the total beside a
    /// few names. departmentId may be null.
    /// </summary>
    Task<(int Count, List<string> SampleNames)> CountAffectedEmployeesAsync(Guid? departmentId);
}
