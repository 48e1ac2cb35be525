/*
 * Wraps the recruitment routes: the dashboard, job openings, candidates and their applications,
 * the stage pipeline, interviews and hired people. Every method is a single request through the
 * shared API client and returns what that client returns; no state is kept here. Filter DTOs
 * become query strings through QueryString.Of, while the simpler lists build their queries by
 * hand.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Recruitment;

namespace HRSystem.Client.Services;

/// <summary>
/// Job openings, candidates, the pipeline, interviews and hires (api/recruitment).
/// </summary>
public class RecruitmentService : IRecruitmentService
{
    private const string Base = "api/recruitment";
    private readonly IApiClient _apiClient;

    public RecruitmentService(IApiClient apiClient) => _apiClient = apiClient;

    public Task<RecruitmentDashboardDto?> GetDashboardAsync() => _apiClient.GetAsync<RecruitmentDashboardDto?>($"{Base}/dashboard");

    public Task<PagedResult<JobOpeningListDto>?> GetJobOpeningsAsync(int page = 1, int pageSize = 10) =>
        _apiClient.GetAsync<PagedResult<JobOpeningListDto>?>($"{Base}/job-openings?page={page}&pageSize={pageSize}");

    public Task<JobOpeningDto?> GetJobOpeningByIdAsync(Guid id) => _apiClient.GetAsync<JobOpeningDto?>($"{Base}/job-openings/{id}");

    public Task<JobOpeningDto?> CreateJobOpeningAsync(CreateJobOpeningDto dto) => _apiClient.PostAsync<JobOpeningDto?>($"{Base}/job-openings", dto);

    public Task<JobOpeningDto?> UpdateJobOpeningAsync(Guid id, UpdateJobOpeningDto dto) =>
        _apiClient.PutAsync<JobOpeningDto?>($"{Base}/job-openings/{id}", dto);

    public Task<bool> DeleteJobOpeningAsync(Guid id) => _apiClient.DeleteAsync($"{Base}/job-openings/{id}");

    public Task<List<string>?> GetOpenJobTitlesAsync() => _apiClient.GetAsync<List<string>?>($"{Base}/job-openings/open-titles");

    /// <summary>
    /// This lookup uses api/positions rather than the recruitment base path, filtered to one
    /// department.
    /// </summary>
    public Task<List<PositionSelectDto>?> GetPositionsByDepartmentAsync(Guid departmentId) =>
        _apiClient.GetAsync<List<PositionSelectDto>?>($"api/positions/by-department/{departmentId}");

    /// <summary>
    /// A start-of-day value is sent in round-trip ISO form and escaped, because that string
    /// contains colons and must stay one query value. Without a value, the parameter is left out.
    /// </summary>
    public Task<RecruitmentCandidateStatsDto?> GetCandidateStatsAsync(DateTime? todayUtcStart = null) =>
        _apiClient.GetAsync<RecruitmentCandidateStatsDto?>(todayUtcStart is { } t
            ? $"{Base}/candidates/stats?todayUtcStart={Uri.EscapeDataString(t.ToString("O"))}"
            : $"{Base}/candidates/stats");

    /// <summary>
    /// The filter becomes the query string with one parameter per property that is non-null and not
    /// an empty string. Adding a property to the filter DTO therefore adds a parameter.
    /// </summary>
    public Task<PagedResult<RecruitmentCandidateListDto>?> GetCandidatesAsync(RecruitmentCandidateFilterDto filter) =>
        _apiClient.GetAsync<PagedResult<RecruitmentCandidateListDto>?>($"{Base}/candidates?{QueryString.Of(filter)}");

    public Task<RecruitmentCandidateDetailDto?> GetCandidateAsync(Guid id) =>
        _apiClient.GetAsync<RecruitmentCandidateDetailDto?>($"{Base}/candidates/{id}");

    public Task<RecruitmentCandidateDetailDto?> CreateApplicationAsync(CreateRecruitmentApplicationDto dto) =>
        _apiClient.PostAsync<RecruitmentCandidateDetailDto?>($"{Base}/applications", dto);

    public Task<RecruitmentCandidateDetailDto?> TransitionStageAsync(Guid applicationId, TransitionRecruitmentStageDto dto) =>
        _apiClient.PostAsync<RecruitmentCandidateDetailDto?>($"{Base}/applications/{applicationId}/stage", dto);

    public Task<RecruitmentCandidateDetailDto?> UpdateRecruiterNotesAsync(Guid applicationId, UpdateRecruiterNotesDto dto) =>
        _apiClient.PutAsync<RecruitmentCandidateDetailDto?>($"{Base}/applications/{applicationId}/notes", dto);

    /// <summary>
    /// This call and the convert call post with no body; the route alone names the application.
    /// </summary>
    public Task<RecruitmentCandidateDetailDto?> SendToHrAsync(Guid applicationId) =>
        _apiClient.PostAsync<RecruitmentCandidateDetailDto?>($"{Base}/applications/{applicationId}/send-to-hr");

    public Task<EmployeeDto?> ConvertToEmployeeAsync(Guid applicationId) =>
        _apiClient.PostAsync<EmployeeDto?>($"{Base}/applications/{applicationId}/convert");

    /// <summary>
    /// Both parameters are always sent, with an absent value sent as empty, so a call with no
    /// arguments queries search=&amp;stage=.
    /// </summary>
    public Task<List<RecruitmentPipelineColumnDto>?> GetPipelineAsync(string? search = null, string? stage = null) =>
        _apiClient.GetAsync<List<RecruitmentPipelineColumnDto>?>(
            $"{Base}/pipeline?search={Uri.EscapeDataString(search ?? string.Empty)}&stage={Uri.EscapeDataString(stage ?? string.Empty)}");

    public Task<PagedResult<RecruitmentInterviewRowDto>?> GetInterviewsAsync(RecruitmentInterviewFilterDto filter) =>
        _apiClient.GetAsync<PagedResult<RecruitmentInterviewRowDto>?>($"{Base}/interviews?{QueryString.Of(filter)}");

    /// <summary>
    /// The result is the new interview's id, or null when the client returns none.
    /// </summary>
    public Task<Guid?> ScheduleInterviewAsync(CreateRecruitmentInterviewDto dto) => _apiClient.PostAsync<Guid?>($"{Base}/interviews", dto);

    /// <summary>
    /// Completing and cancelling return the server's boolean answer as the result.
    /// </summary>
    public Task<bool> CompleteInterviewAsync(Guid interviewId, CompleteRecruitmentInterviewDto dto) =>
        _apiClient.PostAsync<bool>($"{Base}/interviews/{interviewId}/complete", dto);

    public Task<bool> CancelInterviewAsync(Guid interviewId) => _apiClient.PostAsync<bool>($"{Base}/interviews/{interviewId}/cancel");

    public Task<RecruitmentHiredMetricsDto?> GetHiredMetricsAsync() => _apiClient.GetAsync<RecruitmentHiredMetricsDto?>($"{Base}/hired/metrics");

    /// <summary>
    /// Uses the same filter-to-query path as the candidate and interview lists.
    /// </summary>
    public Task<PagedResult<RecruitmentHiredRowDto>?> GetHiredAsync(RecruitmentHiredFilterDto filter) =>
        _apiClient.GetAsync<PagedResult<RecruitmentHiredRowDto>?>($"{Base}/hired?{QueryString.Of(filter)}");
}
