/*
 * Declares the client-side performance operations. These are a dashboard and reports with optional
 * filters, review cycles, and reviews with summary, update and approval. Goals get create, read,
 * update and delete, plus a separate progress update.
 */
using System.Net.Http.Json;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Performance;

namespace HRSystem.Client.Services;

public interface IPerformanceService
{
    Task<PerformanceDashboardDto?> GetDashboardAsync(PerformanceDashboardFilterDto? filter = null);
    Task<PerformanceReportDto?> GetReportsAsync(PerformanceReportFilterDto? filter = null);
    Task<List<PerformanceReviewCycleSelectDto>?> GetCycleSelectListAsync();
    /// <summary>
    /// Takes the same CreatePerformanceReviewCycleDto as CreateCycleAsync, so one form can preview
    /// a cycle before creating it.
    /// </summary>
    Task<CyclePreviewDto?> PreviewCycleAsync(CreatePerformanceReviewCycleDto dto);
    Task<PerformanceReviewCycleDto?> CreateCycleAsync(CreatePerformanceReviewCycleDto dto);

    /// <summary>
    /// cycleId defaults to null, so a summary can be requested without choosing a cycle.
    /// </summary>
    Task<PerformanceReviewSummaryDto?> GetReviewSummaryAsync(Guid? cycleId = null);
    Task<PagedResult<PerformanceReviewListDto>?> GetReviewsAsync(PerformanceReviewFilterDto filter);
    Task<PerformanceReviewDto?> GetReviewByIdAsync(Guid id);
    Task<PerformanceReviewDto?> UpdateReviewAsync(Guid id, UpdatePerformanceReviewDto dto);
    Task<PerformanceReviewDto?> ApproveReviewAsync(Guid id, ApprovePerformanceReviewDto dto);

    Task<PagedResult<PerformanceGoalListDto>?> GetGoalsAsync(PerformanceGoalFilterDto filter);
    Task<PerformanceGoalDto?> GetGoalByIdAsync(Guid id);
    Task<PerformanceGoalDto?> CreateGoalAsync(CreatePerformanceGoalDto dto);
    Task<PerformanceGoalDto?> UpdateGoalAsync(Guid id, UpdatePerformanceGoalDto dto);
    Task<bool> DeleteGoalAsync(Guid id);
    Task<PerformanceGoalDto?> UpdateGoalProgressAsync(Guid id, UpdateGoalProgressDto dto);
}
