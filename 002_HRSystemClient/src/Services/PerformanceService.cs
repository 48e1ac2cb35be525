/*
 * Calls the performance review and goal endpoints through IApiClient, turning filter DTOs into
 * query strings for the requests. Goals use one route base and everything else uses the other. The
 * public methods are thin forwarders, and four private static builders hold the query logic. The
 * dashboard and report builders return either an empty string or one that already starts with '?'.
 * The review and goal builders return only the pairs joined by '&', and their callers add the '?'.
 * Most responses are typed as nullable, so callers must check for null.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Performance;

namespace HRSystem.Client.Services;

public class PerformanceService : IPerformanceService
{
    /// <summary>
    /// Reviews, cycles, the dashboard, the summary and reports all use this base; only goals use
    /// the second one.
    /// </summary>
    private const string ReviewsBase = "api/performance-reviews";
    private const string GoalsBase = "api/performance-goals";
    private readonly IApiClient _apiClient;

    public PerformanceService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    /// <summary>
    /// A null filter produces no query string at all.
    /// </summary>
    public Task<PerformanceDashboardDto?> GetDashboardAsync(PerformanceDashboardFilterDto? filter = null)
    {
        var query = BuildDashboardQuery(filter);
        return _apiClient.GetAsync<PerformanceDashboardDto>($"{ReviewsBase}/dashboard{query}");
    }

    public Task<PerformanceReportDto?> GetReportsAsync(PerformanceReportFilterDto? filter = null)
    {
        var query = BuildReportQuery(filter);
        return _apiClient.GetAsync<PerformanceReportDto>($"{ReviewsBase}/reports{query}");
    }

    public Task<List<PerformanceReviewCycleSelectDto>> GetCycleSelectListAsync()
        => _apiClient.GetAsync<List<PerformanceReviewCycleSelectDto>>($"{ReviewsBase}/cycles/select");

    public Task<CyclePreviewDto?> PreviewCycleAsync(CreatePerformanceReviewCycleDto dto)
        => _apiClient.PostAsync<CyclePreviewDto>($"{ReviewsBase}/cycles/preview", dto);

    public Task<PerformanceReviewCycleDto?> CreateCycleAsync(CreatePerformanceReviewCycleDto dto)
        => _apiClient.PostAsync<PerformanceReviewCycleDto>($"{ReviewsBase}/cycles", dto);

    /// <summary>
    /// There is only one optional parameter, so the query is built inline rather than through a
    /// builder.
    /// </summary>
    public Task<PerformanceReviewSummaryDto?> GetReviewSummaryAsync(Guid? cycleId = null)
    {
        var query = cycleId.HasValue ? $"?cycleId={cycleId.Value}" : string.Empty;
        return _apiClient.GetAsync<PerformanceReviewSummaryDto>($"{ReviewsBase}/summary{query}");
    }

    public Task<PagedResult<PerformanceReviewListDto>?> GetReviewsAsync(PerformanceReviewFilterDto filter)
    {
        var query = BuildReviewFilterQuery(filter);
        // The builder's output has no '?' and always contains paging, so the '?' is added here
        // unconditionally.
        return _apiClient.GetAsync<PagedResult<PerformanceReviewListDto>>($"{ReviewsBase}?{query}");
    }

    public Task<PerformanceReviewDto?> GetReviewByIdAsync(Guid id)
        => _apiClient.GetAsync<PerformanceReviewDto>($"{ReviewsBase}/{id}");

    public Task<PerformanceReviewDto?> UpdateReviewAsync(Guid id, UpdatePerformanceReviewDto dto)
        => _apiClient.PutAsync<PerformanceReviewDto>($"{ReviewsBase}/{id}", dto);

    public Task<PerformanceReviewDto?> ApproveReviewAsync(Guid id, ApprovePerformanceReviewDto dto)
        => _apiClient.PostAsync<PerformanceReviewDto>($"{ReviewsBase}/{id}/approve", dto);

    public Task<PagedResult<PerformanceGoalListDto>?> GetGoalsAsync(PerformanceGoalFilterDto filter)
    {
        var query = BuildGoalFilterQuery(filter);
        return _apiClient.GetAsync<PagedResult<PerformanceGoalListDto>>($"{GoalsBase}?{query}");
    }

    public Task<PerformanceGoalDto?> GetGoalByIdAsync(Guid id)
        => _apiClient.GetAsync<PerformanceGoalDto>($"{GoalsBase}/{id}");

    public Task<PerformanceGoalDto?> CreateGoalAsync(CreatePerformanceGoalDto dto)
        => _apiClient.PostAsync<PerformanceGoalDto>(GoalsBase, dto);

    public Task<PerformanceGoalDto?> UpdateGoalAsync(Guid id, UpdatePerformanceGoalDto dto)
        => _apiClient.PutAsync<PerformanceGoalDto>($"{GoalsBase}/{id}", dto);

    /// <summary>
    /// Unlike the other members, this one awaits. The bool from DeleteAsync passes through
    /// unchanged.
    /// </summary>
    public async Task<bool> DeleteGoalAsync(Guid id)
        => await _apiClient.DeleteAsync($"{GoalsBase}/{id}");

    /// <summary>
    /// Progress is sent by PATCH to its own sub-route, separate from the full PUT update.
    /// </summary>
    public Task<PerformanceGoalDto?> UpdateGoalProgressAsync(Guid id, UpdateGoalProgressDto dto)
        => _apiClient.PatchAsync<PerformanceGoalDto>($"{GoalsBase}/{id}/progress", dto);

    /// <summary>
    /// Returns an empty string for a null filter or one with no usable values. Otherwise it returns
    /// "?" followed by the pairs joined by '&amp;'.
    /// </summary>
    private static string BuildDashboardQuery(PerformanceDashboardFilterDto? filter)
    {
        if (filter == null)
        {
            return string.Empty;
        }

        var parameters = new List<string>();
        if (filter.CycleId.HasValue)
        {
            parameters.Add($"CycleId={filter.CycleId.Value}");
        }
        // PeriodType is free text, so it is escaped. Blank or whitespace-only values are dropped.
        if (!string.IsNullOrWhiteSpace(filter.PeriodType))
        {
            parameters.Add($"PeriodType={Uri.EscapeDataString(filter.PeriodType)}");
        }

        return parameters.Count > 0 ? "?" + string.Join("&", parameters) : string.Empty;
    }

    private static string BuildReportQuery(PerformanceReportFilterDto? filter)
    {
        if (filter == null)
        {
            return string.Empty;
        }

        var parameters = new List<string>();
        if (filter.CycleId.HasValue)
        {
            parameters.Add($"CycleId={filter.CycleId.Value}");
        }
        // Invariant formatting keeps '.' as the decimal separator. A fractional threshold such as
        // 4.5 is therefore sent as "4.5", not "4,5" under a culture that uses a comma.
        parameters.Add(FormattableString.Invariant($"HighPerformerThreshold={filter.HighPerformerThreshold}"));
        // These three parameters are added unconditionally. For any non-null filter, the result
        // therefore always starts with '?'.
        parameters.Add($"HighPerformerPage={filter.HighPerformerPage}");
        parameters.Add($"HighPerformerPageSize={filter.HighPerformerPageSize}");

        return parameters.Count > 0 ? "?" + string.Join("&", parameters) : string.Empty;
    }

    /// <summary>
    /// The filter must not be null. The returned pairs have no leading '?'.
    /// </summary>
    private static string BuildReviewFilterQuery(PerformanceReviewFilterDto filter)
    {
        var queryParams = new List<string>();

        if (!string.IsNullOrWhiteSpace(filter.SearchTerm))
            queryParams.Add($"SearchTerm={Uri.EscapeDataString(filter.SearchTerm)}");
        if (filter.CycleId.HasValue)
            queryParams.Add($"CycleId={filter.CycleId.Value}");
        if (filter.DepartmentId.HasValue)
            queryParams.Add($"DepartmentId={filter.DepartmentId.Value}");
        if (filter.Status.HasValue)
            queryParams.Add($"Status={(int)filter.Status.Value}");

        // Paging is always added last, so the returned string is never empty.
        queryParams.Add($"Page={filter.Page}");
        queryParams.Add($"PageSize={filter.PageSize}");

        return string.Join("&", queryParams);
    }

    private static string BuildGoalFilterQuery(PerformanceGoalFilterDto filter)
    {
        var queryParams = new List<string>();

        if (!string.IsNullOrWhiteSpace(filter.SearchTerm))
            queryParams.Add($"SearchTerm={Uri.EscapeDataString(filter.SearchTerm)}");
        if (filter.EmployeeId.HasValue)
            queryParams.Add($"EmployeeId={filter.EmployeeId.Value}");
        if (filter.DepartmentId.HasValue)
            queryParams.Add($"DepartmentId={filter.DepartmentId.Value}");
        if (filter.Status.HasValue)
            queryParams.Add($"Status={(int)filter.Status.Value}");
        if (filter.Category.HasValue)
            queryParams.Add($"Category={(int)filter.Category.Value}");
        // Dates are written as a four-digit year, month and day joined by hyphens, with any time
        // part dropped.
        if (filter.DueDateFrom.HasValue)
            queryParams.Add($"DueDateFrom={filter.DueDateFrom.Value:yyyy-MM-dd}");
        if (filter.DueDateTo.HasValue)
            queryParams.Add($"DueDateTo={filter.DueDateTo.Value:yyyy-MM-dd}");

        queryParams.Add($"Page={filter.Page}");
        queryParams.Add($"PageSize={filter.PageSize}");

        return string.Join("&", queryParams);
    }
}
