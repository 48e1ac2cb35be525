/*
 * Reads recruitment interviews for calendars, counts, paged lists and scheduling checks. Detailed
 * reads load the application and its job opening. ScheduledIn keeps only scheduled interviews that
 * overlap a time window; both the range list and the count use it. The paged search adds its
 * optional filters one at a time and sorts newest first before paging.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Recruitment;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Recruitment interviews, read with their application and its job opening. The range queries see
/// only interviews still scheduled.
/// </summary>
public class RecruitmentInterviewRepository : Repository<RecruitmentInterview>, IRecruitmentInterviewRepository
{
    public RecruitmentInterviewRepository(TenantDbContext context) : base(context) { }

    /// <summary>
    /// The include path is tracked, so interviews from GetByIdWithDetailsAsync can be changed and
    /// saved.
    /// </summary>
    private IQueryable<RecruitmentInterview> Detailed =>
        Set.Include(i => i.RecruitmentApplication).ThenInclude(a => a!.JobOpening);

    /// <summary>
    /// A range test with both ends inclusive: start on or before toUtc, and end on or after
    /// fromUtc. An interview with no end counts as ending at its start. For example, an interview
    /// from 09:00 with no end matches a window of 08:00–09:00 but not one of 09:30–10:00.
    /// </summary>
    private IQueryable<RecruitmentInterview> ScheduledIn(IQueryable<RecruitmentInterview> query, DateTime fromUtc, DateTime toUtc) =>
        query.Where(i => i.Status == RecruitmentInterviewStatus.Scheduled
            && i.ScheduledStartUtc <= toUtc && (i.ScheduledEndUtc ?? i.ScheduledStartUtc) >= fromUtc);

    /// <summary>
    /// Earliest first. Take limits the rows in the database after ordering.
    /// </summary>
    public Task<List<RecruitmentInterview>> GetInRangeWithApplicationsAsync(DateTime fromUtc, DateTime toUtc, int take) =>
        ScheduledIn(Detailed, fromUtc, toUtc).OrderBy(i => i.ScheduledStartUtc).Take(take).ToListAsync();

    /// <summary>
    /// Uses the bare set, with no includes, because only a count is needed.
    /// </summary>
    public Task<int> CountInRangeAsync(DateTime fromUtc, DateTime toUtc) => ScheduledIn(Set, fromUtc, toUtc).CountAsync();

    public Task<PagedResult<RecruitmentInterview>> GetPagedAsync(RecruitmentInterviewFilterDto filter)
    {
        var query = Detailed;
        if (!string.IsNullOrWhiteSpace(filter.Search))
        {
            // The trimmed term becomes a contains pattern. ILike runs a case-insensitive match in
            // PostgreSQL, using SearchPattern.Escape as the escape character.
            var pattern = SearchPattern.Contains(filter.Search.Trim());
            // Matches on the interview title, the applicant's name or the job opening's title.
            query = query.Where(i => EF.Functions.ILike(i.Title, pattern, SearchPattern.Escape)
                || EF.Functions.ILike(i.RecruitmentApplication!.FullName, pattern, SearchPattern.Escape)
                || EF.Functions.ILike(i.RecruitmentApplication!.JobOpening!.Title, pattern, SearchPattern.Escape));
        }
        // The filter applies only when EnumFilter returns a set of values; otherwise every status
        // is kept.
        if (RecruitmentLabels.EnumFilter<RecruitmentInterviewStatus>(filter.Status) is { } statuses)
            query = query.Where(i => statuses.Contains(i.Status));
        if (RecruitmentLabels.EnumFilter<RecruitmentInterviewType>(filter.InterviewType) is { } types)
            query = query.Where(i => types.Contains(i.InterviewType));
        // When JobTitle is not the "all" choice, the trimmed title must equal the job opening's
        // title exactly.
        if (!RecruitmentLabels.IsAll(filter.JobTitle))
        {
            var title = filter.JobTitle!.Trim();
            query = query.Where(i => i.RecruitmentApplication!.JobOpening!.Title == title);
        }

        // Newest first, with Id as a tiebreak so interviews sharing a start time keep a fixed
        // order across pages.
        return query.OrderByDescending(i => i.ScheduledStartUtc).ThenBy(i => i.Id)
            .ToPagedResultAsync(filter.Page, filter.PageSize, 10);
    }

    public Task<RecruitmentInterview?> GetByIdWithDetailsAsync(Guid id) => Detailed.FirstOrDefaultAsync(i => i.Id == id);

    /// <summary>
    /// True when the application already has at least one interview still scheduled.
    /// </summary>
    public Task<bool> HasScheduledInterviewForApplicationAsync(Guid recruitmentApplicationId) =>
        Set.AnyAsync(i => i.RecruitmentApplicationId == recruitmentApplicationId
            && i.Status == RecruitmentInterviewStatus.Scheduled);
}
