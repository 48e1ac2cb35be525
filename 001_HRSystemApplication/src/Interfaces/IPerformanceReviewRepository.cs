using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Performance;
using HRSystem.Domain.Entities;

namespace HRSystem.Application.Interfaces;

public interface IPerformanceReviewRepository : IRepository<PerformanceReview>
{
    Task<PerformanceReview?> GetDetailAsync(Guid id);
    Task<PagedResult<PerformanceReview>> GetPagedAsync(PerformanceReviewFilterDto filter);
    /// <summary>
    /// Returns null when the employee has no review in that cycle.
    /// </summary>
    Task<PerformanceReview?> GetByCycleAndEmployeeAsync(Guid cycleId, Guid employeeId);
    Task<List<PerformanceReview>> GetByEmployeeAsync(Guid employeeId);

    /// <summary>Returns (total, completed, in progress, not started) counts; uses indexed aggregation.</summary>
    Task<(int Total, int Completed, int InProgress, int NotStarted)> GetStatusCountsAsync(Guid? cycleId);

    /// <summary>Return the N most recently updated reviews for dashboard summary rows.</summary>
    Task<List<PerformanceReview>> GetRecentReviewsAsync(int count);
    Task<decimal> GetAverageScoreAsync(Guid? cycleId);
    /// <summary>
    /// One tuple per department carries both the average score and the total, completed and
    /// active review counts, so a single call fills a department row.
    /// </summary>
    Task<List<(Guid DepartmentId, string DepartmentName, decimal AvgScore, int TotalReviews, int CompletedReviews, int ActiveReviews)>> GetDepartmentStatsAsync(Guid? cycleId);
    Task<List<(int Score, int Count)>> GetRatingDistributionAsync(Guid? cycleId);
    /// <summary>
    /// TotalCount is returned beside one page of Items, so callers can page without a second query.
    /// </summary>
    Task<(List<PerformanceReview> Items, int TotalCount)> GetTopPerformersAsync(decimal threshold, int page, int pageSize);
    /// <summary>
    /// periodType is a free string. The accepted values are not fixed by this signature.
    /// </summary>
    Task<List<(string Label, decimal AvgScore, int TotalReviews)>> GetTrendsAsync(string periodType, Guid? cycleId);

    /// <summary>Count active cycles whose period ends within the next <paramref name="withinDays"/> days.</summary>
    Task<int> GetExpiringSoonCountAsync(int withinDays = 14);

    /// <summary>Return up to <paramref name="count"/> reviewers who have PendingReview assignments: their names and profile pictures.</summary>
    Task<List<(string EmployeeName, string? ProfilePictureUrl)>> GetPendingReviewersAsync(int count);
}
