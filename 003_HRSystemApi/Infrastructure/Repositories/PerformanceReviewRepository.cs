/*
 * Reads performance reviews for lists and detail, and computes the figures for dashboard
 * statistics. Detailed loads the employee with position and department, the cycle and the reviewer
 * for entity reads. The statistics start from InCycle, which limits rows to one cycle when an id
 * is given, or from Scored, which also drops reviews without a score; they aggregate in the
 * database and then shape the results in memory.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Performance;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Performance reviews with employee, cycle and reviewer; score statistics count scored reviews only.
/// </summary>
public class PerformanceReviewRepository : Repository<PerformanceReview>, IPerformanceReviewRepository
{
    public PerformanceReviewRepository(TenantDbContext context) : base(context) { }

    private IQueryable<PerformanceReview> Detailed => Set
        .Include(r => r.Employee).ThenInclude(e => e!.Position)
        .Include(r => r.Employee).ThenInclude(e => e!.Department)
        .Include(r => r.Cycle)
        .Include(r => r.ReviewerEmployee);

    /// <summary>
    /// A null cycle id means all cycles.
    /// </summary>
    private IQueryable<PerformanceReview> InCycle(Guid? cycleId) =>
        cycleId.HasValue ? Set.Where(r => r.PerformanceReviewCycleId == cycleId.Value) : Set;

    private IQueryable<PerformanceReview> Scored(Guid? cycleId) => InCycle(cycleId).Where(r => r.Score != null);

    public Task<PerformanceReview?> GetDetailAsync(Guid id) => Detailed.FirstOrDefaultAsync(r => r.Id == id);

    public async Task<PagedResult<PerformanceReview>> GetPagedAsync(PerformanceReviewFilterDto filter)
    {
        var query = Detailed.WhereEmployeeMatches(r => r.Employee, filter.SearchTerm, includeCode: false);
        if (filter.CycleId.HasValue)
            query = query.Where(r => r.PerformanceReviewCycleId == filter.CycleId.Value);
        if (filter.DepartmentId.HasValue)
            query = query.Where(r => r.Employee!.DepartmentId == filter.DepartmentId.Value);
        if (filter.Status.HasValue)
            query = query.Where(r => r.Status == filter.Status.Value);
        // Score bounds are inclusive; once either bound is given, a review with no score fails the
        // comparison and drops out.
        if (filter.MinScore.HasValue)
            query = query.Where(r => r.Score >= filter.MinScore.Value);
        if (filter.MaxScore.HasValue)
            query = query.Where(r => r.Score <= filter.MaxScore.Value);

        // Newest cycles first, then by employee first and last name, with Id keeping pages stable.
        return await query.OrderByDescending(r => r.Cycle!.StartDate)
            .ThenBy(r => r.Employee!.FirstName).ThenBy(r => r.Employee!.LastName).ThenBy(r => r.Id)
            .ToPagedResultAsync(filter.Page, filter.PageSize);
    }

    public Task<PerformanceReview?> GetByCycleAndEmployeeAsync(Guid cycleId, Guid employeeId) =>
        Detailed.FirstOrDefaultAsync(r => r.PerformanceReviewCycleId == cycleId && r.EmployeeId == employeeId);

    public Task<List<PerformanceReview>> GetByEmployeeAsync(Guid employeeId) =>
        Detailed.Where(r => r.EmployeeId == employeeId)
            .OrderByDescending(r => r.Cycle!.StartDate).ThenByDescending(r => r.CreatedAt)
            .ToListAsync();

    /// <summary>
    /// Despite the tuple's names, the service reads the four values as (total, completed,
    /// in progress, not started), so that is what they hold.
    /// </summary>
    public async Task<(int Total, int Completed, int InProgress, int NotStarted)> GetStatusCountsAsync(Guid? cycleId)
    {
        // One grouped query gives a count per status; a status with no reviews is absent from the
        // dictionary and reads as 0 through GetValueOrDefault.
        var counts = await InCycle(cycleId)
            .GroupBy(r => r.Status)
            .Select(g => new { Status = g.Key, Count = g.Count() })
            .ToDictionaryAsync(x => x.Status, x => x.Count);
        int Of(PerformanceReviewStatus status) => counts.GetValueOrDefault(status);
        // The first value sums every status returned, so it exceeds the other three together
        // whenever reviews exist in statuses other than those three.
        return (counts.Values.Sum(), Of(PerformanceReviewStatus.Completed),
            Of(PerformanceReviewStatus.InProgress), Of(PerformanceReviewStatus.NotStarted));
    }

    /// <summary>
    /// Orders by last change time, falling back to creation time for reviews never updated; a
    /// negative count gives an empty list.
    /// </summary>
    public Task<List<PerformanceReview>> GetRecentReviewsAsync(int count) =>
        Detailed.OrderByDescending(r => r.UpdatedAt ?? r.CreatedAt).ThenBy(r => r.Id)
            .Take(Math.Max(count, 0))
            .ToListAsync();

    public async Task<decimal> GetAverageScoreAsync(Guid? cycleId)
    {
        // AverageAsync over a nullable score yields null when no review is scored, and that
        // becomes 0; Math.Round with two digits rounds halves to even, so 3.125 gives 3.12.
        var average = await Scored(cycleId).AverageAsync(r => r.Score);
        return Math.Round(average ?? 0m, 2);
    }

    public async Task<List<(Guid DepartmentId, string DepartmentName, decimal AvgScore, int TotalReviews, int CompletedReviews, int ActiveReviews)>> GetDepartmentStatsAsync(Guid? cycleId)
    {
        // Reviews of employees without a department are skipped; grouping by department id and
        // name yields one row per department.
        var rows = await InCycle(cycleId)
            .Where(r => r.Employee!.DepartmentId != null)
            .GroupBy(r => new { Id = r.Employee!.DepartmentId!.Value, r.Employee.Department!.Name })
            .Select(g => new
            {
                g.Key.Id,
                g.Key.Name,
                Average = g.Average(r => r.Score),
                Total = g.Count(),
                Completed = g.Count(r => r.Status == PerformanceReviewStatus.Completed),
            })
            .OrderBy(x => x.Name)
            .ToListAsync();
        // The last value counts every review that is not Completed: 10 reviews with 6 completed
        // give 4, whatever the other statuses are.
        return rows.Select(x => (x.Id, x.Name, Math.Round(x.Average ?? 0m, 2), x.Total, x.Completed, x.Total - x.Completed)).ToList();
    }

    /// <summary>
    /// Every rating from 1 to 5 appears, each score rounded to the nearest whole rating (halves up).
    /// </summary>
    public async Task<List<(int Score, int Count)>> GetRatingDistributionAsync(Guid? cycleId)
    {
        // Counts per distinct score come from the database, and are then merged into rating
        // buckets in memory.
        var rows = await Scored(cycleId)
            .GroupBy(r => r.Score!.Value)
            .Select(g => new { Score = g.Key, Count = g.Count() })
            .ToListAsync();
        // Example: 2.5 rounds to 3 and 2.49 to 2; 0.4 rounds to 0 and is clamped up to 1, and 6 is
        // clamped down to 5.
        var buckets = rows
            .GroupBy(x => Math.Clamp((int)Math.Round(x.Score, MidpointRounding.AwayFromZero), 1, 5))
            .ToDictionary(g => g.Key, g => g.Sum(x => x.Count));
        // Ratings with no reviews still appear, with a count of 0.
        return Enumerable.Range(1, 5).Select(rating => (rating, buckets.GetValueOrDefault(rating))).ToList();
    }

    public async Task<(List<PerformanceReview> Items, int TotalCount)> GetTopPerformersAsync(decimal threshold, int page, int pageSize)
    {
        // The threshold is inclusive; the highest score comes first, with ties ordered by first
        // name, last name and Id.
        var result = await Detailed.Where(r => r.Score != null && r.Score >= threshold)
            .OrderByDescending(r => r.Score)
            .ThenBy(r => r.Employee!.FirstName).ThenBy(r => r.Employee!.LastName).ThenBy(r => r.Id)
            .ToPagedResultAsync(page, pageSize);
        return (result.Items, result.TotalCount);
    }

    /// <summary>
    /// Reviews fall in the period of their cycle's end date. periodType "Monthly" gives labels
    /// like "Mar 2025", "Yearly" (or "Annual") "2025", anything else quarters like "Q1 2025";
    /// periods come oldest first.
    /// </summary>
    public async Task<List<(string Label, decimal AvgScore, int TotalReviews)>> GetTrendsAsync(string periodType, Guid? cycleId)
    {
        // Keeping a sum and a count per end month lets quarters and years be combined exactly in
        // memory, instead of averaging averages.
        var rows = await Scored(cycleId)
            .GroupBy(r => new { r.Cycle!.EndDate.Year, r.Cycle.EndDate.Month })
            .Select(g => new { g.Key.Year, g.Key.Month, Sum = g.Sum(r => r.Score!.Value), Count = g.Count() })
            .ToListAsync();

        // A null periodType stays null, matches neither list and falls through to quarters.
        var type = periodType?.Trim().ToLowerInvariant();
        var monthly = type is "monthly" or "month";
        var yearly = type is "yearly" or "year" or "annual" or "annually";
        return rows
            .GroupBy(x => (x.Year, Part: monthly ? x.Month : yearly ? 0 : (x.Month - 1) / 3 + 1))
            .OrderBy(g => g.Key.Year).ThenBy(g => g.Key.Part)
            .Select(g =>
            {
                // InvariantCulture keeps English month abbreviations whatever the server's
                // culture.
                var label = monthly
                    ? new DateTime(g.Key.Year, g.Key.Part, 1).ToString("MMM yyyy", System.Globalization.CultureInfo.InvariantCulture)
                    : yearly ? g.Key.Year.ToString() : $"Q{g.Key.Part} {g.Key.Year}";
                var count = g.Sum(x => x.Count);
                // Count cannot be zero, because each group comes from at least one scored review;
                // the average is total score over total count, rounded to two digits.
                return (label, Math.Round(g.Sum(x => x.Sum) / count, 2), count);
            })
            .ToList();
    }

    public Task<int> GetExpiringSoonCountAsync(int withinDays = 14)
    {
        // Today is the UTC date, and the window includes both today and the day withinDays later,
        // so 14 covers 15 calendar days; a negative value counts nothing.
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        var last = today.AddDays(withinDays);
        return Context.Set<PerformanceReviewCycle>().CountAsync(c =>
            c.Status == ReviewCycleStatus.Active && c.EndDate >= today && c.EndDate <= last);
    }

    /// <summary>
    /// Reviewers with the most open reviews in active cycles first. The service reads the first
    /// value as the reviewer's name and the second as the profile picture URL (null when unset),
    /// so that is what they hold, whatever the tuple's names say.
    /// </summary>
    public async Task<List<(string EmployeeName, string? ProfilePictureUrl)>> GetPendingReviewersAsync(int count)
    {
        // A review is pending only if it has a reviewer, is not Completed and belongs to an Active
        // cycle.
        var rows = await Set
            .Where(r => r.ReviewerEmployeeId != null
                && r.Status != PerformanceReviewStatus.Completed
                && r.Cycle!.Status == ReviewCycleStatus.Active)
            .GroupBy(r => new
            {
                Id = r.ReviewerEmployeeId!.Value,
                r.ReviewerEmployee!.FirstName,
                r.ReviewerEmployee.LastName,
                r.ReviewerEmployee.ProfilePictureUrl,
            })
            .Select(g => new { g.Key.FirstName, g.Key.LastName, g.Key.ProfilePictureUrl, Pending = g.Count() })
            .OrderByDescending(x => x.Pending).ThenBy(x => x.FirstName).ThenBy(x => x.LastName)
            .Take(Math.Max(count, 0))
            .ToListAsync();
        return rows.Select(x => ($"{x.FirstName} {x.LastName}", x.ProfilePictureUrl!)).ToList();
    }

}
