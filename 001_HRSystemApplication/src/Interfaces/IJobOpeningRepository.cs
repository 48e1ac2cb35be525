using HRSystem.Application.Common;
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Repository interface for Job Opening operations
/// </summary>
public interface IJobOpeningRepository : IRepository<JobOpening>
{
    Task<JobOpening?> GetByIdWithDepartmentAsync(Guid id);
    /// <summary>
    /// Page and page size are plain ints, with no filter object, unlike the employee and document
    /// queries.
    /// </summary>
    Task<PagedResult<JobOpening>> GetPagedAsync(int page, int pageSize);
    /// <summary>
    /// One lookup for many openings, returning a map keyed by opening id.
    /// </summary>
    Task<Dictionary<Guid, int>> GetApplicantCountsAsync(IReadOnlyCollection<Guid> jobOpeningIds);

    /// <summary>Distinct titles of published open tenders (public job board).</summary>
    Task<List<string>> GetOpenJobTitlesAsync();

    /// <summary>Published open tenders, most recently created first (dashboard hiring board).</summary>
    Task<List<JobOpening>> GetOpenJobsForDashboardAsync(int take);
}
