/*
 * Declares recruitment application queries. It covers detail loads with either the job or the full
 * CV data, filtered, pipeline and hired listings, and count queries by stage, by interview and
 * offer stage, and by time window.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Recruitment;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

public interface IRecruitmentApplicationRepository : IRepository<RecruitmentApplication>
{
    Task<RecruitmentApplication?> GetByIdWithJobAsync(Guid id);
    Task<PagedResult<RecruitmentApplication>> GetPagedAsync(RecruitmentCandidateFilterDto filter);
    /// <summary>
    /// Returns one count per stage, in a dictionary keyed by the stage enum.
    /// </summary>
    Task<Dictionary<RecruitmentApplicationStage, int>> GetCountsByStageAsync();
    Task<int> GetTotalCountAsync();
    Task<int> GetCountInInterviewStageAsync();
    Task<int> GetCountInOfferStageAsync();
    /// <summary>
    /// hiredSinceUtc is nullable with no default, so callers must pass a value or null explicitly.
    /// </summary>
    Task<int> GetHiredCountAsync(DateTime? hiredSinceUtc);
    Task<int> GetCountAppliedSinceAsync(DateTime sinceUtc);
    /// <summary>
    /// The check pairs one job opening with one email address; excludeApplicationId defaults to
    /// null.
    /// </summary>
    Task<bool> ExistsForJobAndEmailAsync(Guid jobOpeningId, string email, Guid? excludeApplicationId = null);

    /// <summary>Application with full CV details (education, skills, experience lines) for detail page.</summary>
    Task<RecruitmentApplication?> GetByIdWithFullDetailAsync(Guid id);
    Task<List<RecruitmentApplication>> GetForPipelineAsync(string? search, string? stageFilter);
    Task<PagedResult<RecruitmentApplication>> GetHiredPagedAsync(RecruitmentHiredFilterDto filter);
    /// <summary>
    /// The year and month together name one calendar month in UTC.
    /// </summary>
    Task<int> CountHiredInUtcMonthAsync(int year, int month);
    /// <summary>
    /// Counts hired applications against a read-only collection of onboarding statuses.
    /// </summary>
    Task<int> CountHiredWithOnboardingAsync(IReadOnlyCollection<RecruitmentOnboardingStatus> statuses);
}
