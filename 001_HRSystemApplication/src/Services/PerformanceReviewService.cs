/*
 * Manages performance review cycles and the reviews inside them, and builds dashboard and report
 * figures from repository queries. Each public method first checks its input and returns a failed
 * Result when a rule is broken. It then works through the cycle, review and employee repositories.
 * The write methods also record a notification through NotifyAsync. Changes are staged with
 * AddAsync or UpdateAsync and re-read for the response before the shared unit of work's
 * SaveChangesAsync runs, which every public method except GetDashboardAsync calls. Unexpected
 * exceptions are logged and rethrown rather than turned into failed Results.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Notification;
using HRSystem.Application.DTOs.Performance;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Common;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

/// <summary>
/// Besides the six readonly dependencies set in the constructor, the class keeps no state of its
/// own.
/// </summary>
public class PerformanceReviewService : IPerformanceReviewService
{
    /// <summary>
    /// Number of reviews that GetDashboardAsync asks for when filling the recent appraisals list.
    /// </summary>
    private const int RecentAppraisalsCount = 5;
    /// <summary>
    /// Number of pending reviewers that both the dashboard and the report request through
    /// MapPendingAvatarsAsync.
    /// </summary>
    private const int PendingAvatarsCount = 4;

    // Benchmark score shown in performance reports
    private const decimal DefaultBenchmarkTarget = 4.0m;
    private readonly IPerformanceReviewCycleRepository _cycleRepository;
    private readonly IPerformanceReviewRepository _reviewRepository;
    private readonly IEmployeeRepository _employeeRepository;
    private readonly INotificationService _notificationService;
    private readonly ILogger<PerformanceReviewService> _logger;
    /// <summary>
    /// Shared unit of work whose SaveChangesAsync commits what the repositories have staged; each
    /// write method depends on that single call near its end.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    /// <summary>
    /// No argument is null-checked, so a missing dependency only shows up as a
    /// NullReferenceException when it is first used.
    /// </summary>
    public PerformanceReviewService(
        IPerformanceReviewCycleRepository cycleRepository,
        IPerformanceReviewRepository reviewRepository,
        IEmployeeRepository employeeRepository,
        INotificationService notificationService,
        ILogger<PerformanceReviewService> logger,
        IUnitOfWork unitOfWork)
    {
        _cycleRepository = cycleRepository;
        _reviewRepository = reviewRepository;
        _employeeRepository = employeeRepository;
        _notificationService = notificationService;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    // ─── Preview ───────────────────────────────────────────────────────────────

    public async Task<Result<CyclePreviewDto>> PreviewCycleAsync(
        CreatePerformanceReviewCycleDto dto)
    {
        try
        {
            // The repository returns the number of affected employees and the department names for
            // the optional department, and no cycle or review is created here.
            var (count, deptNames) = await _cycleRepository.CountAffectedEmployeesAsync(dto.DepartmentId);
            await _unitOfWork.SaveChangesAsync();
            return Result<CyclePreviewDto>.Success(new CyclePreviewDto(count, deptNames));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error previewing cycle");
            throw;
        }
    }

    // ─── Create ────────────────────────────────────────────────────────────────

    public async Task<Result<PerformanceReviewCycleDto>> CreateCycleAsync(
        CreatePerformanceReviewCycleDto dto)
    {
        // This check runs before the try: a department id that is present but equal to Guid.Empty
        // is rejected, while null passes and means no department filter is applied.
        if (dto.DepartmentId.HasValue && dto.DepartmentId.Value == Guid.Empty)
            return Result<PerformanceReviewCycleDto>.Failure("Department ID cannot be empty");

        try
        {
            // The name is checked before the dates, so a blank name combined with bad dates
            // reports only the name error.
            if (string.IsNullOrWhiteSpace(dto.Name))
                return Result<PerformanceReviewCycleDto>.Failure("Cycle name is required.");

            // The end must be strictly later than the start, so an end date equal to the start
            // date is refused.
            if (dto.EndDate <= dto.StartDate)
                return Result<PerformanceReviewCycleDto>.Failure("End date must be after start date.");

            // A new cycle always starts as Active, whatever the DTO holds; the name and
            // description are trimmed, and a null description stays null.
            var cycle = new PerformanceReviewCycle
            {
                Name = dto.Name.Trim(),
                Description = dto.Description?.Trim(),
                StartDate = dto.StartDate,
                EndDate = dto.EndDate,
                DepartmentId = dto.DepartmentId,
                ReviewerAssignment = dto.ReviewerAssignment,
                Status = ReviewCycleStatus.Active,
            };

            await _cycleRepository.AddAsync(cycle);
            // NOTE: SaveChangesAsync is intentionally NOT called here —
            // it runs once at the end (after auto-generating reviews) so the
            // entire create operation is persisted atomically.

            // Auto-generate reviews for all eligible employees
            var activeEmployees = await _employeeRepository.GetByStatusAsync(EmploymentStatus.Active);
            // Only Active and Probation employees get reviews; two status queries are
            // concatenated, and every other employment status is left out.
            var probationEmployees = await _employeeRepository.GetByStatusAsync(EmploymentStatus.Probation);
            var employees = activeEmployees.Concat(probationEmployees).ToList();

            // Department filtering happens in memory after both lists are loaded, e.g. 40 active
            // plus 5 probation employees loaded and the 6 in the chosen department kept.
            if (dto.DepartmentId.HasValue)
                employees = employees.Where(e => e.DepartmentId == dto.DepartmentId.Value).ToList();

            // With no eligible employees the cycle is still created with zero reviews, and both
            // the log entry and the notification report a count of 0.
            if (employees.Count > 0)
            {
                // Each review links to the new cycle, takes the employee's ManagerId as reviewer
                // without consulting ReviewerAssignment, and starts as NotStarted.
                var reviews = employees.Select(e => new PerformanceReview
                {
                    PerformanceReviewCycleId = cycle.Id,
                    EmployeeId = e.Id,
                    ReviewerEmployeeId = e.ManagerId,
                    Status = PerformanceReviewStatus.NotStarted
                }).ToList();

                // Reviews are added one at a time and stay staged until the single save at the
                // end.
                foreach (var review in reviews)
                    await _reviewRepository.AddAsync(review);
            }

            _logger.LogInformation(
                "Performance review cycle {CycleId} '{Name}' created with {Count} reviews",
                cycle.Id, cycle.Name, employees.Count);

            // NotifyAsync runs before the save and swallows its own errors, so a failed
            // notification neither stops nor undoes the create.
            await NotifyAsync(
                "Review Cycle Created",
                $"Performance review cycle '{cycle.Name}' has been created with {employees.Count} review(s).",
                NotificationType.HRNotification,
                relatedEntityId: cycle.Id,
                relatedEntityType: "PerformanceReviewCycle");

            // The cycle is re-read with its reviews so that the returned DTO carries review
            // counts; the null-forgiving operator below assumes this lookup finds it.
            var created = await _cycleRepository.GetWithReviewsAsync(cycle.Id);
            await _unitOfWork.SaveChangesAsync();
            return Result<PerformanceReviewCycleDto>.Success(MapCycleToDto(created!));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating performance review cycle");
            throw;
        }
    }

    // ─── Get Cycles ────────────────────────────────────────────────────────────

    public async Task<Result<PagedResult<PerformanceReviewCycleListDto>>> GetCyclesAsync(
        int page, int pageSize)
    {
        try
        {
            // Page and pageSize are passed on as given, and the response echoes the page values
            // from the repository result rather than from the arguments.
            var paged = await _cycleRepository.GetPagedAsync(page, pageSize);
            // MapCycleToListDto counts each cycle's Reviews collection, so those totals rely on
            // the repository having loaded the reviews.
            var dtos = paged.Items.Select(MapCycleToListDto).ToList();
            await _unitOfWork.SaveChangesAsync();
            return Result<PagedResult<PerformanceReviewCycleListDto>>.Success(
                new PagedResult<PerformanceReviewCycleListDto>(dtos, paged.TotalCount, paged.Page, paged.PageSize));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting review cycles");
            throw;
        }
    }

    // ─── Get Cycle By Id ───────────────────────────────────────────────────────

    public async Task<Result<PerformanceReviewCycleDto>> GetCycleByIdAsync(Guid id)
    {
        try
        {
            // The cycle is loaded with its reviews because MapCycleToDto counts them; an unknown
            // id yields a failed Result rather than an exception.
            var cycle = await _cycleRepository.GetWithReviewsAsync(id);
            if (cycle == null)
                return Result<PerformanceReviewCycleDto>.Failure("Review cycle not found.");
            await _unitOfWork.SaveChangesAsync();
            return Result<PerformanceReviewCycleDto>.Success(MapCycleToDto(cycle));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting review cycle {Id}", id);
            throw;
        }
    }

    // ─── Update Cycle ──────────────────────────────────────────────────────────

    public async Task<Result<PerformanceReviewCycleDto>> UpdateCycleAsync(
        Guid id, UpdatePerformanceReviewCycleDto dto)
    {
        // The id and the dates are checked before any database access, but the name is checked
        // only after loading, so an unknown id with a blank name reports "not found".
        if (id == Guid.Empty)
            return Result<PerformanceReviewCycleDto>.Failure("Cycle ID cannot be empty");

        if (dto.EndDate <= dto.StartDate)
            return Result<PerformanceReviewCycleDto>.Failure("End date must be after start date.");

        try
        {
            // A plain load is enough for the edit; the reviews are fetched later, only to build
            // the response.
            var cycle = await _cycleRepository.GetByIdAsync(id);
            if (cycle == null)
                return Result<PerformanceReviewCycleDto>.Failure("Review cycle not found.");

            if (string.IsNullOrWhiteSpace(dto.Name))
                return Result<PerformanceReviewCycleDto>.Failure("Cycle name is required.");

            // Only name, description, dates and status change: DepartmentId and ReviewerAssignment
            // stay as they were, and no reviews are added or removed, whatever the new status is.
            cycle.Name = dto.Name.Trim();
            cycle.Description = dto.Description?.Trim();
            cycle.StartDate = dto.StartDate;
            cycle.EndDate = dto.EndDate;
            // Status is copied with no transition rule, so, for example, a Completed cycle can be
            // set back to Active.
            cycle.Status = dto.Status;

            await _cycleRepository.UpdateAsync(cycle);

            await NotifyAsync(
                "Review Cycle Updated",
                $"Performance review cycle '{cycle.Name}' has been updated.",
                NotificationType.HRNotification,
                relatedEntityId: cycle.Id,
                relatedEntityType: "PerformanceReviewCycle");

            // The cycle is re-read with its reviews after UpdateAsync and before the save, so the
            // response can include review counts.
            var updated = await _cycleRepository.GetWithReviewsAsync(id);
            await _unitOfWork.SaveChangesAsync();
            return Result<PerformanceReviewCycleDto>.Success(MapCycleToDto(updated!));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating review cycle {Id}", id);
            throw;
        }
    }

    // ─── Cycle Select List ─────────────────────────────────────────────────────

    public async Task<Result<List<PerformanceReviewCycleSelectDto>>> GetCycleSelectListAsync()
    {
        try
        {
            // The repository builds the select DTOs itself, so no mapping happens here.
            var list = await _cycleRepository.GetCycleSelectListAsync();
            await _unitOfWork.SaveChangesAsync();
            return Result<List<PerformanceReviewCycleSelectDto>>.Success(list);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting cycle select list");
            throw;
        }
    }

    // ─── Review Summary ────────────────────────────────────────────────────────

    public async Task<Result<PerformanceReviewSummaryDto>> GetReviewSummaryAsync(Guid? cycleId)
    {
        try
        {
            // A null cycleId is passed through unchanged; the repository decides what a null cycle
            // covers.
            var (total, completed, inProgress, notStarted) = await _reviewRepository.GetStatusCountsAsync(cycleId);
            await _unitOfWork.SaveChangesAsync();
            return Result<PerformanceReviewSummaryDto>.Success(
                new PerformanceReviewSummaryDto(total, completed, inProgress, notStarted));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting review summary");
            throw;
        }
    }

    // ─── Get Reviews Paged (filtered) ──────────────────────────────────────────

    public async Task<Result<PagedResult<PerformanceReviewListDto>>> GetReviewsPagedAsync(
        PerformanceReviewFilterDto filter)
    {
        try
        {
            // All filtering and paging is done by the repository, and only the mapping to list
            // DTOs happens here.
            var paged = await _reviewRepository.GetPagedAsync(filter);
            var dtos = paged.Items.Select(MapReviewToListDto).ToList();
            await _unitOfWork.SaveChangesAsync();
            return Result<PagedResult<PerformanceReviewListDto>>.Success(
                new PagedResult<PerformanceReviewListDto>(dtos, paged.TotalCount, paged.Page, paged.PageSize));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting paged reviews");
            throw;
        }
    }

    // ─── Get Review By Id ──────────────────────────────────────────────────────

    public async Task<Result<PerformanceReviewDto>> GetReviewByIdAsync(Guid id)
    {
        try
        {
            // MapReviewToDto dereferences Employee without a null check, so this detail load must
            // include the employee.
            var review = await _reviewRepository.GetDetailAsync(id);
            if (review == null)
                return Result<PerformanceReviewDto>.Failure("Review not found.");
            await _unitOfWork.SaveChangesAsync();
            return Result<PerformanceReviewDto>.Success(MapReviewToDto(review));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting review {Id}", id);
            throw;
        }
    }

    // ─── Update Review ─────────────────────────────────────────────────────────

    public async Task<Result<PerformanceReviewDto>> UpdateReviewAsync(
        Guid id, UpdatePerformanceReviewDto dto, Guid? callerEmployeeId = null)
    {
        // An empty Guid is rejected before the review is loaded.
        if (id == Guid.Empty)
            return Result<PerformanceReviewDto>.Failure("Review ID cannot be empty");

        // These inclusive bounds are applied only on the path for callers other than the subject,
        // e.g. 1 and 5 pass while 0 and 6 fail.
        const int minScore = 1;
        const int maxScore = 5;

        try
        {
            var review = await _reviewRepository.GetDetailAsync(id);
            if (review == null)
                return Result<PerformanceReviewDto>.Failure("Review not found.");

            // A completed review is frozen for the subject and for every other caller alike.
            if (review.Status == PerformanceReviewStatus.Completed)
                return Result<PerformanceReviewDto>.Failure("Cannot update a completed review.");

            // Self-assessment: only the subject employee may submit their own reflection
            if (callerEmployeeId.HasValue && callerEmployeeId.Value == review.EmployeeId)
            {
                // The subject may send only a self-assessment: any score, or any manager feedback
                // (even an empty string), is refused rather than ignored.
                if (dto.Score.HasValue)
                    return Result<PerformanceReviewDto>.Failure(
                        "You cannot set the score on your own review.");
                if (dto.ManagerFeedback != null)
                    return Result<PerformanceReviewDto>.Failure(
                        "You cannot set manager feedback on your own review.");
                // Status may only be left as-is; you cannot self-submit/approve
                if (dto.Status.HasValue && dto.Status.Value != review.Status)
                    return Result<PerformanceReviewDto>.Failure(
                        "You cannot change review status on your own review.");

                // A null value keeps the stored text, so the subject cannot clear it through this
                // call, although an empty string does replace it.
                review.EmployeeSelfAssessment = dto.EmployeeSelfAssessment ?? review.EmployeeSelfAssessment;

                // Move to InProgress if still NotStarted and self-assessment provided
                if (review.Status == PerformanceReviewStatus.NotStarted
                    && !string.IsNullOrWhiteSpace(review.EmployeeSelfAssessment))
                    review.Status = PerformanceReviewStatus.InProgress;

                // This path stages the change and saves it but sends no notification, unlike the
                // path below.
                await _reviewRepository.UpdateAsync(review);
                _logger.LogInformation(
                    "Performance review {ReviewId} self-assessment updated by subject employee", id);
                // The review is re-read after the update and before the save, so the response
                // reflects the new state.
                var updatedSelf = await _reviewRepository.GetDetailAsync(id);
                await _unitOfWork.SaveChangesAsync();
                return Result<PerformanceReviewDto>.Success(MapReviewToDto(updatedSelf!));
            }

            // The score is validated only when it is supplied; a null score skips the check and
            // keeps the stored value.
            if (dto.Score.HasValue &&
                (dto.Score.Value < minScore || dto.Score.Value > maxScore))
                return Result<PerformanceReviewDto>.Failure($"Score must be between {minScore}.0 and {maxScore}.0.");

            // With ??, each null field keeps its stored value, so none can be cleared here; this
            // path also accepts a self-assessment, including when callerEmployeeId is null.
            review.Score = dto.Score ?? review.Score;
            review.ManagerFeedback = dto.ManagerFeedback ?? review.ManagerFeedback;
            review.EmployeeSelfAssessment = dto.EmployeeSelfAssessment ?? review.EmployeeSelfAssessment;

            // A requested Completed status is dropped without error and the rest of the update
            // still goes through; any other requested status, NotStarted included, is applied.
            if (dto.Status.HasValue && dto.Status.Value != PerformanceReviewStatus.Completed)
            {
                // Completed can only be set via ApproveReviewAsync
                review.Status = dto.Status.Value;
            }

            // This runs after the status copy, so a request with Status NotStarted and Score 3
            // ends as InProgress; blank feedback or a self-assessment alone does not move it.
            if (review.Status == PerformanceReviewStatus.NotStarted
                && (dto.Score.HasValue || !string.IsNullOrWhiteSpace(dto.ManagerFeedback)))
            {
                review.Status = PerformanceReviewStatus.InProgress;
            }

            // UpdateAsync only stages the change; it is persisted by the SaveChangesAsync call
            // below.
            await _reviewRepository.UpdateAsync(review);

            _logger.LogInformation("Performance review {ReviewId} updated", id);

            // review.Employee is dereferenced directly, which relies on GetDetailAsync having
            // loaded it.
            await NotifyAsync(
                "Performance Review Updated",
                $"Performance review for {review.Employee.FullName} has been updated.",
                NotificationType.HRNotification,
                relatedEntityId: review.Id,
                relatedEntityType: "PerformanceReview");

            // The review is re-read before the save so the response shows the updated status and
            // fields.
            var updated = await _reviewRepository.GetDetailAsync(id);
            await _unitOfWork.SaveChangesAsync();
            return Result<PerformanceReviewDto>.Success(MapReviewToDto(updated!));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating review {Id}", id);
            throw;
        }
    }

    // ─── Approve Review ────────────────────────────────────────────────────────

    public async Task<Result<PerformanceReviewDto>> ApproveReviewAsync(
        Guid id,
        Guid approvedByUserId,
        ApprovePerformanceReviewDto dto,
        Guid? callerEmployeeId = null)
    {
        // Both ids are checked before any database access.
        if (id == Guid.Empty)
            return Result<PerformanceReviewDto>.Failure("Review ID cannot be empty");

        if (approvedByUserId == Guid.Empty)
            return Result<PerformanceReviewDto>.Failure("Approved by user ID cannot be empty");

        try
        {
            var review = await _reviewRepository.GetDetailAsync(id);
            if (review == null)
                return Result<PerformanceReviewDto>.Failure("Review not found.");

            // Prevent the reviewee from approving their own review
            if (callerEmployeeId.HasValue && callerEmployeeId.Value == review.EmployeeId)
                return Result<PerformanceReviewDto>.Failure("You cannot approve your own performance review.");

            // The self-approval check comes first, so a subject calling this on their own
            // completed review gets the self-approval message.
            if (review.Status == PerformanceReviewStatus.Completed)
                return Result<PerformanceReviewDto>.Failure("Review is already completed.");

            // Any status other than Completed can be approved, NotStarted included, as long as a
            // score is set; this is the only place in the class that sets Completed.
            if (review.Score is null)
                return Result<PerformanceReviewDto>.Failure("Score is required before approving a review.");

            review.Status = PerformanceReviewStatus.Completed;
            // DateTime.UtcNow is read separately here and on the next line, so ApprovedAt and a
            // newly set SubmittedAt can differ slightly.
            review.ApprovedAt = DateTime.UtcNow;
            review.ApprovedByUserId = approvedByUserId;
            // An earlier SubmittedAt is kept; the value is filled in only when none has been
            // recorded.
            review.SubmittedAt ??= DateTime.UtcNow;

            // Null or blank feedback keeps the stored text instead of clearing it.
            if (!string.IsNullOrWhiteSpace(dto.ManagerFeedback))
                review.ManagerFeedback = dto.ManagerFeedback;

            await _reviewRepository.UpdateAsync(review);

            _logger.LogInformation(
                "Performance review {ReviewId} approved by user {UserId}", id, approvedByUserId);

            // The notification uses review.Employee, which GetDetailAsync is relied on to load.
            await NotifyAsync(
                "Performance Review Approved",
                $"Performance review for {review.Employee.FullName} has been approved.",
                NotificationType.HRNotification,
                relatedEntityId: review.Id,
                relatedEntityType: "PerformanceReview");

            var updated = await _reviewRepository.GetDetailAsync(id);
            await _unitOfWork.SaveChangesAsync();
            return Result<PerformanceReviewDto>.Success(MapReviewToDto(updated!));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error approving review {Id}", id);
            throw;
        }
    }

    // ─── Dashboard ─────────────────────────────────────────────────────────────

    public async Task<Result<PerformanceDashboardDto>> GetDashboardAsync(PerformanceDashboardFilterDto filter)
    {
        try
        {
            // An explicit CycleId from the filter is used as given.
            var cycleId = filter.CycleId;
            if (!cycleId.HasValue)
            {
                // Without a cycle id, the active cycle with the latest EndDate is chosen; if none
                // is active, cycleId stays null and null is passed to the count, average and
                // department queries.
                var activeCycles = await _cycleRepository.GetActiveCyclesAsync();
                if (activeCycles.Count > 0)
                {
                    // Pick the active cycle with the latest EndDate
                    cycleId = activeCycles.OrderByDescending(c => c.EndDate).First().Id;
                }
            }

            // ── Summary ──────────────────────────────────────────────────
            var (total, completed, inProgress, notStarted) = await _reviewRepository.GetStatusCountsAsync(cycleId);
            // The cast before dividing avoids integer division: 7 completed of 12 gives 58.333…,
            // rounded to 58.3 using decimal's default to-even midpoint rule, and a total of 0
            // gives 0 instead of dividing by zero.
            var completionPct = total > 0 ? Math.Round((decimal)completed / total * 100, 1) : 0m;
            var avgScore = await _reviewRepository.GetAverageScoreAsync(cycleId);
            // This call takes no cycle id, so its count does not follow the selected or fallback
            // cycle.
            var expiringSoon = await _reviewRepository.GetExpiringSoonCountAsync(14);
            // Pending adds in-progress and not-started counts, e.g. 3 plus 4 gives 7.
            var pendingCount = inProgress + notStarted;
            // The avatar list is fetched without a cycle id, so it is the same whichever cycle is
            // selected.
            var pendingAvatars = await MapPendingAvatarsAsync(PendingAvatarsCount);

            // Top performer overall
            var (topReviews, _) = await _reviewRepository.GetTopPerformersAsync(1m, 1, 1);
            // The query arguments follow the same threshold, page, pageSize order as the report's
            // high-performer call, so this asks for one review scoring at least 1 and passes no
            // cycle id.
            TopPerformerDto? topPerformer = null;
            if (topReviews.Count > 0)
            {
                // Score! assumes the repository returns only scored reviews.
                var r = topReviews[0];
                topPerformer = new TopPerformerDto(
                    r.EmployeeId,
                    r.Employee.FullName,
                    r.Employee.Position?.Title,
                    r.Employee.Department?.Name,
                    r.Employee.ProfilePictureUrl,
                    r.Score!.Value,
                    PerformanceBadgeHelper.GetBadgeLabel(r.Score),
                    1);
            }

            // ── Trends ───────────────────────────────────────────────────
            var rawTrends = await _reviewRepository.GetTrendsAsync(filter.PeriodType, filter.CycleId);
            // Trends receive filter.CycleId rather than the fallback cycleId, so with no cycle
            // chosen they are queried with null while the other sections use the fallback.
            var trends = rawTrends.Select(t => new PerformanceTrendDto(t.Label, t.AvgScore, t.TotalReviews)).ToList();

            // ── Department Health ────────────────────────────────────────
            var rawDept = await _reviewRepository.GetDepartmentStatsAsync(cycleId);
            // Per-department completion uses the same formula as the overall figure, e.g. 3 of 8
            // gives 37.5, and 0 reviews gives 0.
            var deptHealth = rawDept.Select(d => new DepartmentHealthDto(
                d.DepartmentId,
                d.DepartmentName,
                d.AvgScore,
                d.TotalReviews > 0 ? Math.Round((decimal)d.CompletedReviews / d.TotalReviews * 100, 1) : 0m,
                d.CompletedReviews,
                d.TotalReviews,
                d.ActiveReviews)).ToList();

            // ── Recent Appraisals ────────────────────────────────────────
            var recentReviews = await _reviewRepository.GetRecentReviewsAsync(RecentAppraisalsCount);
            // Recent reviews are fetched without a cycle id, and Score is passed as nullable since
            // it is not asserted here.
            var recentAppraisals = recentReviews.Select(r => new RecentAppraisalDto(
                r.EmployeeId,
                r.Employee.FullName,
                r.Employee.ProfilePictureUrl,
                r.Employee.Department?.Name,
                r.Score,
                r.Status,
                MapReviewStatus(r.Status))).ToList();

            // GetDashboardAsync makes no SaveChangesAsync call, unlike the other public methods.
            var dto = new PerformanceDashboardDto(
                total,
                completionPct,
                avgScore,
                expiringSoon,
                pendingCount,
                pendingAvatars,
                topPerformer,
                trends,
                deptHealth,
                recentAppraisals);

            return Result<PerformanceDashboardDto>.Success(dto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error building performance dashboard");
            throw;
        }
    }

    // ─── Reports ───────────────────────────────────────────────────────────────

    public async Task<Result<PerformanceReportDto>> GetReportsAsync(PerformanceReportFilterDto filter)
    {
        try
        {
            // ── Org metrics ──────────────────────────────────────────────
            var companyAvg = await _reviewRepository.GetAverageScoreAsync(filter.CycleId);
            // The in-progress and not-started counts are discarded here; the report instead
            // derives pending work as total minus completed.
            var (totalReviews, completedReviews, _, _) =
                await _reviewRepository.GetStatusCountsAsync(filter.CycleId);

            // The same rounded percentage as the dashboard, and 0 when there are no reviews.
            var completionRate = totalReviews > 0
                ? Math.Round((decimal)completedReviews / totalReviews * 100, 1)
                : 0m;
            // For example, 20 total and 15 completed gives 5, covering every status counted as not
            // completed.
            var pendingIntervention = totalReviews - completedReviews;
            // This is the same pending-reviewer list as the dashboard, fetched without
            // filter.CycleId.
            var pendingAvatars = await MapPendingAvatarsAsync(PendingAvatarsCount);

            // ── Top performer ─────────────────────────────────────────────
            var (topReviews, _) = await _reviewRepository.GetTopPerformersAsync(1m, 1, 1);
            // As on the dashboard, this top-performer query takes no cycle id, so it ignores
            // filter.CycleId.
            TopPerformerDto? topPerformer = null;
            if (topReviews.Count > 0)
            {
                var r = topReviews[0];
                topPerformer = new TopPerformerDto(
                    r.EmployeeId,
                    r.Employee.FullName,
                    r.Employee.Position?.Title,
                    r.Employee.Department?.Name,
                    r.Employee.ProfilePictureUrl,
                    r.Score!.Value,
                    PerformanceBadgeHelper.GetBadgeLabel(r.Score),
                    1);
            }

            // ── Rating distribution ───────────────────────────────────────
            var rawDist = await _reviewRepository.GetRatingDistributionAsync(filter.CycleId);
            // Buckets are passed through as the repository returns them; no missing scores are
            // filled in.
            var ratingDist = rawDist.Select(r => new RatingDistributionDto(r.Score, r.Count)).ToList();

            // ── Department comparison ─────────────────────────────────────
            var rawDept = await _reviewRepository.GetDepartmentStatsAsync(filter.CycleId);
            // The comparison keeps only each department's average and drops its completion
            // figures.
            var deptComparison = rawDept.Select(d => new DepartmentComparisonDto(
                d.DepartmentId,
                d.DepartmentName,
                d.AvgScore)).ToList();

            // ── High performers (paged) ───────────────────────────────────
            var (highPerformerReviews, highPerformerTotal) = await _reviewRepository.GetTopPerformersAsync(
                filter.HighPerformerThreshold,
                filter.HighPerformerPage,
                filter.HighPerformerPageSize);

            // Every row receives the same trailing value 1 as the top performer, not its position
            // within the page.
            var highPerformers = highPerformerReviews.Select(r => new HighPerformerDto(
                r.EmployeeId,
                r.Employee.FullName,
                r.Employee.ProfilePictureUrl,
                r.Employee.Department?.Name,
                r.Employee.Position?.Title,
                r.Score!.Value,
                PerformanceBadgeHelper.GetBadgeLabel(r.Score),
                1)).ToList();

            // DefaultBenchmarkTarget is a fixed constant, not computed from the data.
            var report = new PerformanceReportDto(
                topPerformer,
                companyAvg,
                DefaultBenchmarkTarget,
                completionRate,
                pendingIntervention,
                pendingAvatars,
                ratingDist,
                deptComparison,
                highPerformers,
                highPerformerTotal);

            // This save follows only reads, and it runs before the successful Result is returned.
            await _unitOfWork.SaveChangesAsync();
            return Result<PerformanceReportDto>.Success(report);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error building performance report");
            throw;
        }
    }

    /// <summary>
    /// Item1 is used both as the display name and as the source for the initials, while Item2 is
    /// passed through unchanged.
    /// </summary>
    private async Task<List<PendingReviewerAvatarDto>> MapPendingAvatarsAsync(int count)
    {
        var pending = await _reviewRepository.GetPendingReviewersAsync(count);
        return pending.Select(p => new PendingReviewerAvatarDto(
            p.Item1,
            BuildInitials(p.Item1),
            p.Item2)).ToList();
    }

    /// <summary>
    /// Examples: "first middle last" gives "FL", a single word "admin" gives "AD", "x" gives "X",
    /// and an empty string gives an empty string.
    /// </summary>
    private static string BuildInitials(string name)
    {
        // Only space characters split the name, with empty entries removed, so tabs stay inside
        // the parts.
        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 2)
            return $"{char.ToUpperInvariant(parts[0][0])}{char.ToUpperInvariant(parts[^1][0])}";
        // The first two characters come from the raw name, not a trimmed one, so " ab" yields "
        // A".
        return name.Length >= 2 ? name[..2].ToUpperInvariant() : name.ToUpperInvariant();
    }

    // ─── Notification Helper ───────────────────────────────────────────────────

    private async Task NotifyAsync(
        string title, string message, NotificationType type,
        Guid? relatedEntityId = null, string? relatedEntityType = null, Guid? userId = null)
    {
        // Failures are logged and swallowed so that a notification problem never breaks or rolls
        // back the calling operation.
        try
        {
            // No caller in this class passes userId, so it is always null here, and the fifth
            // constructor argument is always null too.
            await _notificationService.CreateAsync(new CreateNotificationDto(
                userId, title, message, type, null, relatedEntityType, relatedEntityId));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to create notification: {Title}", title);
        }
    }

    // ─── Mapping ───────────────────────────────────────────────────────────────

    private static PerformanceReviewCycleDto MapCycleToDto(PerformanceReviewCycle c)
    {
        // The reviews are materialised once so the four counts below enumerate a list rather than
        // the collection again.
        var reviews = c.Reviews.ToList();
        return new PerformanceReviewCycleDto(
            c.Id,
            c.Name,
            c.Description,
            c.StartDate,
            c.EndDate,
            c.DepartmentId,
            c.Department?.Name,
            c.ReviewerAssignment,
            MapReviewerAssignment(c.ReviewerAssignment),
            c.Status,
            MapCycleStatus(c.Status),
            TotalReviews: reviews.Count,
            CompletedReviews: reviews.Count(r => r.Status == PerformanceReviewStatus.Completed),
            PendingReviews: reviews.Count(r =>
                r.Status == PerformanceReviewStatus.InProgress
                || r.Status == PerformanceReviewStatus.Draft
                || r.Status == PerformanceReviewStatus.PendingApproval),
            NotStartedReviews: reviews.Count(r => r.Status == PerformanceReviewStatus.NotStarted),
            c.CreatedAt);
    }

    /// <summary>
    /// The list view reports only the completed count and the total count, taken from the loaded
    /// Reviews.
    /// </summary>
    private static PerformanceReviewCycleListDto MapCycleToListDto(PerformanceReviewCycle c)
    {
        var reviews = c.Reviews.ToList();
        var completed = reviews.Count(r => r.Status == PerformanceReviewStatus.Completed);
        return new PerformanceReviewCycleListDto(
            c.Id,
            c.Name,
            c.StartDate,
            c.EndDate,
            c.Status,
            MapCycleStatus(c.Status),
            completed,
            reviews.Count);
    }

    /// <summary>
    /// A missing Cycle gives an empty cycle name and a missing reviewer gives a null name, but
    /// Employee must be loaded or this throws.
    /// </summary>
    private static PerformanceReviewDto MapReviewToDto(PerformanceReview r) => new(
        r.Id,
        r.PerformanceReviewCycleId,
        r.Cycle?.Name ?? string.Empty,
        r.EmployeeId,
        r.Employee.FullName,
        r.Employee.ProfilePictureUrl,
        r.Employee.Position?.Title,
        r.Employee.Department?.Name,
        r.ReviewerEmployeeId,
        r.ReviewerEmployee?.FullName,
        r.Score,
        PerformanceBadgeHelper.GetBadgeLabel(r.Score),
        r.Status,
        MapReviewStatus(r.Status),
        r.ManagerFeedback,
        r.EmployeeSelfAssessment,
        r.SubmittedAt,
        r.ApprovedAt,
        r.CreatedAt);

    /// <summary>
    /// This uses the same null handling as MapReviewToDto: Cycle is optional, Employee is required.
    /// </summary>
    private static PerformanceReviewListDto MapReviewToListDto(PerformanceReview r) => new(
        r.Id,
        r.EmployeeId,
        r.Employee.FullName,
        r.Employee.ProfilePictureUrl,
        r.Employee.Position?.Title,
        r.Employee.Department?.Name,
        r.Cycle?.Name ?? string.Empty,
        r.Score,
        PerformanceBadgeHelper.GetBadgeLabel(r.Score),
        r.Status,
        MapReviewStatus(r.Status));

    /// <summary>
    /// Values outside the listed cases fall back to the enum's ToString, so a value with no named
    /// member prints its number.
    /// </summary>
    private static string MapReviewStatus(PerformanceReviewStatus s) => s switch
    {
        PerformanceReviewStatus.NotStarted => "Not Started",
        PerformanceReviewStatus.Draft => "Draft",
        PerformanceReviewStatus.InProgress => "In Progress",
        PerformanceReviewStatus.PendingApproval => "Pending Approval",
        PerformanceReviewStatus.Completed => "Completed",
        _ => s.ToString()
    };

    /// <summary>
    /// Labels for cycle statuses, with the same ToString fallback for unlisted values.
    /// </summary>
    private static string MapCycleStatus(ReviewCycleStatus s) => s switch
    {
        ReviewCycleStatus.Draft => "Draft",
        ReviewCycleStatus.Active => "Active",
        ReviewCycleStatus.Completed => "Completed",
        ReviewCycleStatus.Cancelled => "Cancelled",
        _ => s.ToString()
    };

    /// <summary>
    /// Display labels for reviewer assignment modes, with a ToString fallback for any unlisted
    /// value.
    /// </summary>
    private static string MapReviewerAssignment(ReviewerAssignment a) => a switch
    {
        ReviewerAssignment.ManagerLed => "Manager-led",
        ReviewerAssignment.SelfReview => "Self Review",
        ReviewerAssignment.PeerReview => "Peer Review",
        ReviewerAssignment.ThreeSixty => "360°",
        _ => a.ToString()
    };
}
