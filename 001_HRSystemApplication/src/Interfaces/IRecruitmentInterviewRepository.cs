/*
 * Declares interview queries on top of the generic repository: lists and counts over a UTC window,
 * a filtered page, a detail load, and a check for scheduled interviews per application.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Recruitment;
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

public interface IRecruitmentInterviewRepository : IRepository<RecruitmentInterview>
{
    /// <summary>Interviews overlapping the [fromUtc, toUtc] window, with application + job loaded.</summary>
    Task<List<RecruitmentInterview>> GetInRangeWithApplicationsAsync(DateTime fromUtc, DateTime toUtc, int take);
    /// <summary>
    /// Takes the same fromUtc and toUtc window shape as GetInRangeWithApplicationsAsync, but has no
    /// take argument.
    /// </summary>
    Task<int> CountInRangeAsync(DateTime fromUtc, DateTime toUtc);
    Task<PagedResult<RecruitmentInterview>> GetPagedAsync(RecruitmentInterviewFilterDto filter);
    Task<RecruitmentInterview?> GetByIdWithDetailsAsync(Guid id);
    /// <summary>
    /// Answers for a single application id with a bool.
    /// </summary>
    Task<bool> HasScheduledInterviewForApplicationAsync(Guid recruitmentApplicationId);
}
