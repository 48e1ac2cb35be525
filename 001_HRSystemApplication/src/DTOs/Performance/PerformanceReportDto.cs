/*
 * Immutable records carry a performance report's aggregates: averages, completion rate, rating
 * distribution, department scores and a high-performer list. A filter record with init-only
 * properties supplies the cycle, threshold and paging.
 */
using System;
using System.Collections.Generic;

namespace HRSystem.Application.DTOs.Performance
{
    /// <summary>
    /// TotalHighPerformersCount is held apart from the HighPerformers list, so it can differ from
    /// that list's Count.
    /// </summary>
    public record PerformanceReportDto(
     TopPerformerDto TopPerformer,
     decimal CompanyAverage,
     decimal BenchmarkTarget,
     decimal CompletionRate,
     int ReviewsPendingIntervention,
     List<PendingReviewerAvatarDto> PendingReviewerAvatars,
     List<RatingDistributionDto> RatingDistribution,
     List<DepartmentComparisonDto> DepartmentComparison,
     List<HighPerformerDto> HighPerformers,
     int TotalHighPerformersCount
 );

    public record RatingDistributionDto(
        int Rating,
    int EmployeeCount
);

    public record DepartmentComparisonDto(
     Guid DepartmentId,
      string DepartmentName,
      decimal AverageScore
  );

    public record HighPerformerDto(
     Guid EmployeeId,
      string EmployeeName,
      string? EmployeeProfilePictureUrl,
      string EmployeeDepartment,
      string EmployeePosition,
      decimal Score,
      string ScoreBadge,
      int ReviewCount
  );


    public record PerformanceReportFilterDto
    {
        public Guid? CycleId { get; init; }
        /// <summary>
        /// The defaults apply when an object initializer leaves these properties unset: a 4.5m
        /// threshold, page 1 and a page size of 10.
        /// </summary>
        public decimal HighPerformerThreshold { get; init; } = 4.5m;
        public int HighPerformerPage { get; init; } = 1;
        public int HighPerformerPageSize { get; init; } = 10;
    }
}
