/*
 * Reads job openings for paging, the dashboard and detail views through a tracked query that loads
 * the department and position. Applicant numbers are counted separately from the recruitment
 * applications set, keyed by opening id.
 */
using HRSystem.Application.Common;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Job openings, read with their department and position; open ones first, newest first.
/// </summary>
public class JobOpeningRepository : Repository<JobOpening>, IJobOpeningRepository
{
    public JobOpeningRepository(TenantDbContext context) : base(context) { }

    private IQueryable<JobOpening> Detailed => Set.Include(j => j.Department).Include(j => j.Position);

    public Task<JobOpening?> GetByIdWithDepartmentAsync(Guid id) => Detailed.FirstOrDefaultAsync(j => j.Id == id);

    /// <summary>
    /// Sorted by the numeric value of the status enum, then most recently posted first, with Id
    /// keeping the order stable across pages.
    /// </summary>
    public Task<PagedResult<JobOpening>> GetPagedAsync(int page, int pageSize) =>
        Detailed.OrderBy(j => j.Status).ThenByDescending(j => j.PostedDate).ThenBy(j => j.Id)
            .ToPagedResultAsync(page, pageSize, 10);

    /// <summary>
    /// Openings with no applications are absent from the dictionary rather than mapped to zero, and
    /// an empty id list yields an empty dictionary.
    /// </summary>
    public Task<Dictionary<Guid, int>> GetApplicantCountsAsync(IReadOnlyCollection<Guid> jobOpeningIds) =>
        Context.Set<RecruitmentApplication>()
            .Where(a => jobOpeningIds.Contains(a.JobOpeningId))
            .GroupBy(a => a.JobOpeningId)
            .ToDictionaryAsync(g => g.Key, g => g.Count());

    /// <summary>
    /// Each open title appears once, in alphabetical order.
    /// </summary>
    public Task<List<string>> GetOpenJobTitlesAsync() =>
        Set.Where(j => j.Status == JobOpeningStatus.Open).Select(j => j.Title).Distinct().OrderBy(t => t).ToListAsync();

    public Task<List<JobOpening>> GetOpenJobsForDashboardAsync(int take) =>
        Detailed.Where(j => j.Status == JobOpeningStatus.Open)
            .OrderByDescending(j => j.CreatedAt).Take(take).ToListAsync();
}
