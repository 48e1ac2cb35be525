using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Performance;

namespace HRSystem.Application.Interfaces;

public interface IPerformanceReviewService
{
    /// <summary>
    /// Takes the same dto as CreateCycleAsync, so a preview runs on exactly the input that creation
    /// would receive.
    /// </summary>
    Task<Result<CyclePreviewDto>> PreviewCycleAsync(CreatePerformanceReviewCycleDto dto);
    Task<Result<PerformanceReviewCycleDto>> CreateCycleAsync(CreatePerformanceReviewCycleDto dto);
    Task<Result<PagedResult<PerformanceReviewCycleListDto>>> GetCyclesAsync(int page, int pageSize);
    Task<Result<PerformanceReviewCycleDto>> GetCycleByIdAsync(Guid id);
    Task<Result<PerformanceReviewCycleDto>> UpdateCycleAsync(Guid id, UpdatePerformanceReviewCycleDto dto);
    Task<Result<List<PerformanceReviewCycleSelectDto>>> GetCycleSelectListAsync();

    Task<Result<PerformanceReviewSummaryDto>> GetReviewSummaryAsync(Guid? cycleId);
    Task<Result<PagedResult<PerformanceReviewListDto>>> GetReviewsPagedAsync(PerformanceReviewFilterDto filter);
    Task<Result<PerformanceReviewDto>> GetReviewByIdAsync(Guid id);
    /// <summary>
    /// Persists (and optionally submits) the review. When <paramref name="callerEmployeeId"/>
    /// is set (self-service path), the caller must be the review's <see cref="PerformanceReview.EmployeeId"/>
    /// or <see cref="PerformanceReview.ReviewerEmployeeId"/>.
    /// </summary>
    Task<Result<PerformanceReviewDto>> UpdateReviewAsync(Guid id, UpdatePerformanceReviewDto dto, Guid? callerEmployeeId = null);
    /// <summary>
    /// approvedByUserId is a user id, while callerEmployeeId is an employee id. The two are
    /// different kinds of id and must not be swapped. The self-service check documented for
    /// UpdateReviewAsync is not documented here.
    /// </summary>
    Task<Result<PerformanceReviewDto>> ApproveReviewAsync(Guid id, Guid approvedByUserId, ApprovePerformanceReviewDto dto, Guid? callerEmployeeId = null);

    /// <summary>Aggregated analytics behind the Performance Dashboard &amp; Analytics page.</summary>
    Task<Result<PerformanceDashboardDto>> GetDashboardAsync(PerformanceDashboardFilterDto filter);

    /// <summary>Aggregated analytics behind the Performance Reports page.</summary>
    Task<Result<PerformanceReportDto>> GetReportsAsync(PerformanceReportFilterDto filter);
}
