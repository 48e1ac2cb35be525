/*
 * Exposes the recruitment module over HTTP under api/recruitment. Every action takes its route,
 * query or body values, awaits one IRecruitmentService call and hands the outcome to the base
 * class's FromResult; the controller keeps no state beyond that service. Access is gated at two
 * levels. The class needs a signed-in user and the Recruitment module, and each action adds a
 * Recruitment permission for View, Create or Update, or for Delete on job openings, matching what
 * it does.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Recruitment;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// Recruitment: dashboard, job openings, candidates and their applications through the pipeline
/// stages, interviews, hires, sending to HR and conversion into employees.
/// </summary>
[Route("api/recruitment")]
[Authorize]
[RequireModule("Recruitment")]
public class RecruitmentController : ApiControllerBase
{
    /// <summary>
    /// The only dependency. Each action forwards straight to it, so any validation or not-found
    /// handling happens behind this interface, not in the controller.
    /// </summary>
    private readonly IRecruitmentService _recruitment;

    public RecruitmentController(IRecruitmentService recruitment) => _recruitment = recruitment;

    [RequirePermission("Recruitment", "View")]
    [HttpGet("dashboard")]
    public async Task<ActionResult<RecruitmentDashboardDto>> GetDashboard() => FromResult(await _recruitment.GetDashboardAsync());

    /// <summary>
    /// page and pageSize fall back to 1 and 10 when left out of the query string. They are passed
    /// on unchecked, so zero or negative values reach the service as given.
    /// </summary>
    [RequirePermission("Recruitment", "View")]
    [HttpGet("job-openings")]
    public async Task<ActionResult<PagedResult<JobOpeningListDto>>> GetJobOpenings(int page = 1, int pageSize = 10) =>
        FromResult(await _recruitment.GetJobOpeningsPagedAsync(page, pageSize));

    /// <summary>
    /// Answers with bare title strings rather than job opening DTOs.
    /// </summary>
    [RequirePermission("Recruitment", "View")]
    [HttpGet("job-openings/open-titles")]
    public async Task<ActionResult<List<string>>> GetOpenJobTitles() => FromResult(await _recruitment.GetOpenJobTitleOptionsAsync());

    [RequirePermission("Recruitment", "View")]
    [HttpGet("job-openings/{id:guid}")]
    public async Task<ActionResult<JobOpeningDto>> GetJobOpening(Guid id) => FromResult(await _recruitment.GetJobOpeningByIdAsync(id));

    [RequirePermission("Recruitment", "Create")]
    [HttpPost("job-openings")]
    public async Task<ActionResult<JobOpeningDto>> CreateJobOpening(CreateJobOpeningDto dto) =>
        FromResult(await _recruitment.CreateJobOpeningAsync(dto));

    [RequirePermission("Recruitment", "Update")]
    [HttpPut("job-openings/{id:guid}")]
    public async Task<ActionResult<JobOpeningDto>> UpdateJobOpening(Guid id, UpdateJobOpeningDto dto) =>
        FromResult(await _recruitment.UpdateJobOpeningAsync(id, dto));

    [RequirePermission("Recruitment", "Delete")]
    [HttpDelete("job-openings/{id:guid}")]
    public async Task<ActionResult<bool>> DeleteJobOpening(Guid id) => FromResult(await _recruitment.DeleteJobOpeningAsync(id));

    /// <summary>
    /// todayUtcStart is optional. When the query omits it, the service receives null, so the caller
    /// can say where its own day starts in UTC.
    /// </summary>
    [RequirePermission("Recruitment", "View")]
    [HttpGet("candidates/stats")]
    public async Task<ActionResult<RecruitmentCandidateStatsDto>> GetCandidateStats(DateTime? todayUtcStart) =>
        FromResult(await _recruitment.GetCandidateStatsAsync(todayUtcStart));

    /// <summary>
    /// [FromQuery] fills the filter object's properties from query-string keys of the same names,
    /// so the paging and filter fields arrive as one DTO.
    /// </summary>
    [RequirePermission("Recruitment", "View")]
    [HttpGet("candidates")]
    public async Task<ActionResult<PagedResult<RecruitmentCandidateListDto>>> GetCandidates([FromQuery] RecruitmentCandidateFilterDto filter) =>
        FromResult(await _recruitment.GetCandidatesPagedAsync(filter));

    [RequirePermission("Recruitment", "View")]
    [HttpGet("candidates/{id:guid}")]
    public async Task<ActionResult<RecruitmentCandidateDetailDto>> GetCandidate(Guid id) =>
        FromResult(await _recruitment.GetCandidateByIdAsync(id));

    /// <summary>
    /// Creating an application answers with the candidate's detail view, the same shape the stage,
    /// notes and send-to-HR actions return.
    /// </summary>
    [RequirePermission("Recruitment", "Create")]
    [HttpPost("applications")]
    public async Task<ActionResult<RecruitmentCandidateDetailDto>> CreateApplication(CreateRecruitmentApplicationDto dto) =>
        FromResult(await _recruitment.CreateApplicationAsync(dto));

    /// <summary>
    /// id names the application, not the candidate. The body carries the transition, and the action
    /// makes no check of its own before the service call.
    /// </summary>
    [RequirePermission("Recruitment", "Update")]
    [HttpPost("applications/{id:guid}/stage")]
    public async Task<ActionResult<RecruitmentCandidateDetailDto>> TransitionStage(Guid id, TransitionRecruitmentStageDto dto) =>
        FromResult(await _recruitment.TransitionApplicationStageAsync(id, dto));

    [RequirePermission("Recruitment", "Update")]
    [HttpPut("applications/{id:guid}/notes")]
    public async Task<ActionResult<RecruitmentCandidateDetailDto>> UpdateRecruiterNotes(Guid id, UpdateRecruiterNotesDto dto) =>
        FromResult(await _recruitment.UpdateRecruiterNotesAsync(id, dto));

    /// <summary>
    /// Takes no body: the application id alone marks it as sent to HR.
    /// </summary>
    [RequirePermission("Recruitment", "Update")]
    [HttpPost("applications/{id:guid}/send-to-hr")]
    public async Task<ActionResult<RecruitmentCandidateDetailDto>> SendToHr(Guid id) => FromResult(await _recruitment.MarkSentToHrAsync(id));

    /// <summary>
    /// Carries an Employees Create permission attribute besides Recruitment Update, because the
    /// call yields an employee record, returned as an EmployeeDto.
    /// </summary>
    [RequirePermission("Recruitment", "Update")]
    [RequirePermission("Employees", "Create")]
    [HttpPost("applications/{id:guid}/convert")]
    public async Task<ActionResult<EmployeeDto>> ConvertToEmployee(Guid id) => FromResult(await _recruitment.ConvertToEmployeeAsync(id));

    /// <summary>
    /// search and stage are optional query values and may arrive as null. The answer is a plain
    /// list of pipeline columns, not a paged result.
    /// </summary>
    [RequirePermission("Recruitment", "View")]
    [HttpGet("pipeline")]
    public async Task<ActionResult<List<RecruitmentPipelineColumnDto>>> GetPipeline(string? search, string? stage) =>
        FromResult(await _recruitment.GetPipelineAsync(search, stage));

    [RequirePermission("Recruitment", "View")]
    [HttpGet("interviews")]
    public async Task<ActionResult<PagedResult<RecruitmentInterviewRowDto>>> GetInterviews([FromQuery] RecruitmentInterviewFilterDto filter) =>
        FromResult(await _recruitment.GetInterviewsPagedAsync(filter));

    /// <summary>
    /// Answers with only the new interview's id, not a DTO.
    /// </summary>
    [RequirePermission("Recruitment", "Create")]
    [HttpPost("interviews")]
    public async Task<ActionResult<Guid>> ScheduleInterview(CreateRecruitmentInterviewDto dto) =>
        FromResult(await _recruitment.ScheduleInterviewAsync(dto));

    /// <summary>
    /// Completion takes a body, while cancelling takes none; both answer with a bool.
    /// </summary>
    [RequirePermission("Recruitment", "Update")]
    [HttpPost("interviews/{id:guid}/complete")]
    public async Task<ActionResult<bool>> CompleteInterview(Guid id, CompleteRecruitmentInterviewDto dto) =>
        FromResult(await _recruitment.CompleteInterviewAsync(id, dto));

    [RequirePermission("Recruitment", "Update")]
    [HttpPost("interviews/{id:guid}/cancel")]
    public async Task<ActionResult<bool>> CancelInterview(Guid id) => FromResult(await _recruitment.CancelInterviewAsync(id));

    [RequirePermission("Recruitment", "View")]
    [HttpGet("hired/metrics")]
    public async Task<ActionResult<RecruitmentHiredMetricsDto>> GetHiredMetrics() => FromResult(await _recruitment.GetHiredMetricsAsync());

    /// <summary>
    /// [FromQuery] binds the hired filter the same way as the candidate and interview lists.
    /// </summary>
    [RequirePermission("Recruitment", "View")]
    [HttpGet("hired")]
    public async Task<ActionResult<PagedResult<RecruitmentHiredRowDto>>> GetHired([FromQuery] RecruitmentHiredFilterDto filter) =>
        FromResult(await _recruitment.GetHiredPagedAsync(filter));
}
