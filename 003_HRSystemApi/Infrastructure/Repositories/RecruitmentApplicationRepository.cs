/*
 * Queries recruitment applications for the candidate list, the pipeline, the hired list and
 * dashboard counts. Listing reads start from WithJob, so each application arrives with its job
 * opening, and pass through the shared Search and ForJobTitle filters. They then add the stage,
 * onboarding and date filters that RecruitmentLabels turns from request strings into values,
 * skipping any it returns null for. Lists sort newest first with Id as tie-breaker, and counts run
 * as single database queries.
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
/// Candidates' applications, read with their job opening; lists newest first.
/// </summary>
public class RecruitmentApplicationRepository : Repository<RecruitmentApplication>, IRecruitmentApplicationRepository
{
    public RecruitmentApplicationRepository(TenantDbContext context) : base(context) { }

    private IQueryable<RecruitmentApplication> WithJob => Set.Include(a => a.JobOpening);

    /// <summary>
    /// The base for hire counts; it has no Include since counting needs no job.
    /// </summary>
    private IQueryable<RecruitmentApplication> Hired => Set.Where(a => a.Stage == RecruitmentApplicationStage.Hired);

    public Task<RecruitmentApplication?> GetByIdWithJobAsync(Guid id) => WithJob.FirstOrDefaultAsync(a => a.Id == id);

    public Task<RecruitmentApplication?> GetByIdWithFullDetailAsync(Guid id) =>
        WithJob.Include(a => a.Interviews).FirstOrDefaultAsync(a => a.Id == id);

    public Task<PagedResult<RecruitmentApplication>> GetPagedAsync(RecruitmentCandidateFilterDto filter)
    {
        var query = Search(WithJob, filter.Search);
        // A filter value RecruitmentLabels maps to null adds no stage filter.
        if (RecruitmentLabels.StageFilter(filter.Stage) is { } stages)
            query = query.Where(a => stages.Contains(a.Stage));
        if (RecruitmentLabels.DateRangeStart(filter.DateRange) is { } since)
            query = query.Where(a => a.AppliedAt >= since);
        query = ForJobTitle(query, filter.JobTitle);
        return query.OrderByDescending(a => a.AppliedAt).ThenBy(a => a.Id).ToPagedResultAsync(filter.Page, filter.PageSize, 10);
    }

    /// <summary>
    /// Stages without applications are absent from the dictionary rather than present with 0.
    /// </summary>
    public Task<Dictionary<RecruitmentApplicationStage, int>> GetCountsByStageAsync() =>
        Set.GroupBy(a => a.Stage).ToDictionaryAsync(g => g.Key, g => g.Count());

    public Task<int> GetTotalCountAsync() => Set.CountAsync();

    /// <summary>
    /// Covers both the Technical and the HR interview stage.
    /// </summary>
    public Task<int> GetCountInInterviewStageAsync() =>
        Set.CountAsync(a => a.Stage == RecruitmentApplicationStage.Technical || a.Stage == RecruitmentApplicationStage.HrInterview);

    public Task<int> GetCountInOfferStageAsync() => Set.CountAsync(a => a.Stage == RecruitmentApplicationStage.Offer);

    /// <summary>
    /// A null date counts every hire; otherwise HiredAt on or after the date counts.
    /// </summary>
    public Task<int> GetHiredCountAsync(DateTime? hiredSinceUtc) =>
        Hired.CountAsync(a => hiredSinceUtc == null || a.HiredAt >= hiredSinceUtc);

    public Task<int> GetCountAppliedSinceAsync(DateTime sinceUtc) => Set.CountAsync(a => a.AppliedAt >= sinceUtc);

    public Task<bool> ExistsForJobAndEmailAsync(Guid jobOpeningId, string email, Guid? excludeApplicationId = null)
    {
        // Only surrounding spaces are trimmed before the equality check; excludeApplicationId lets
        // an edited application skip its own row.
        var trimmed = email.Trim();
        return Set.AnyAsync(a => a.JobOpeningId == jobOpeningId && a.Email == trimmed
            && (excludeApplicationId == null || a.Id != excludeApplicationId.Value));
    }

    /// <summary>
    /// Unpaged: every matching application is returned for the board.
    /// </summary>
    public Task<List<RecruitmentApplication>> GetForPipelineAsync(string? search, string? stageFilter)
    {
        var query = Search(WithJob, search);
        if (RecruitmentLabels.StageFilter(stageFilter) is { } stages)
            query = query.Where(a => stages.Contains(a.Stage));
        return query.OrderByDescending(a => a.AppliedAt).ThenBy(a => a.Id).ToListAsync();
    }

    public Task<PagedResult<RecruitmentApplication>> GetHiredPagedAsync(RecruitmentHiredFilterDto filter)
    {
        // Department is loaded through the job opening for the hired list's department column.
        var query = Search(WithJob.Include(a => a.JobOpening!.Department)
            .Where(a => a.Stage == RecruitmentApplicationStage.Hired), filter.Search);
        if (RecruitmentLabels.EnumFilter<RecruitmentOnboardingStatus>(filter.OnboardingStatus) is { } statuses)
            query = query.Where(a => a.OnboardingStatus.HasValue && statuses.Contains(a.OnboardingStatus.Value));
        if (RecruitmentLabels.DateRangeStart(filter.DateRange) is { } since)
            query = query.Where(a => a.HiredAt >= since);
        query = ForJobTitle(query, filter.JobTitle);
        return query.OrderByDescending(a => a.HiredAt).ThenBy(a => a.Id).ToPagedResultAsync(filter.Page, filter.PageSize, 10);
    }

    public Task<int> CountHiredInUtcMonthAsync(int year, int month)
    {
        // Half-open month: month 12 runs from the 1st of December up to, not including, the 1st of
        // January of year + 1, which AddMonths handles; a month outside 1 to 12 makes the DateTime
        // constructor throw.
        var start = new DateTime(year, month, 1);
        var end = start.AddMonths(1);
        return Hired.CountAsync(a => a.HiredAt >= start && a.HiredAt < end);
    }

    public Task<int> CountHiredWithOnboardingAsync(IReadOnlyCollection<RecruitmentOnboardingStatus> statuses) =>
        Hired.CountAsync(a => a.OnboardingStatus.HasValue && statuses.Contains(a.OnboardingStatus.Value));

    private static IQueryable<RecruitmentApplication> Search(IQueryable<RecruitmentApplication> query, string? search)
    {
        if (string.IsNullOrWhiteSpace(search))
            return query;
        // ILike compares case-insensitively, so 'marx' finds 'Marx'; the pattern comes from
        // SearchPattern with its escape character passed alongside, and a null professional title
        // is matched as an empty string.
        var pattern = SearchPattern.Contains(search.Trim());
        return query.Where(a => EF.Functions.ILike(a.FullName, pattern, SearchPattern.Escape)
            || EF.Functions.ILike(a.Email, pattern, SearchPattern.Escape)
            || EF.Functions.ILike(a.ProfessionalTitle ?? "", pattern, SearchPattern.Escape)
            || EF.Functions.ILike(a.JobOpening!.Title, pattern, SearchPattern.Escape));
    }

    private static IQueryable<RecruitmentApplication> ForJobTitle(IQueryable<RecruitmentApplication> query, string? jobTitle)
    {
        // When IsAll accepts the value nothing is filtered; otherwise the trimmed title must equal
        // the job's title exactly, not as a substring.
        if (RecruitmentLabels.IsAll(jobTitle))
            return query;
        var title = jobTitle!.Trim();
        return query.Where(a => a.JobOpening!.Title == title);
    }
}
