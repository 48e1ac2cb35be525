/*
 * Declares the client-side recruitment operations, grouped as dashboard, job openings, candidates
 * and their applications, interviews, and hired metrics. Calls that change an application are
 * keyed by application id and return the updated RecruitmentCandidateDetailDto. These are the
 * stage transition, recruiter notes and sending to HR. ConvertToEmployeeAsync instead returns an
 * EmployeeDto.
 */
using System.Net.Http;
using System.Net.Http.Json;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Recruitment;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.Services;

public interface IRecruitmentService
{
	Task<RecruitmentDashboardDto?> GetDashboardAsync();

	/// <summary>
	/// Defaults to page 1 with 10 items, half the 20 used by the payroll and policy lists.
	/// </summary>
	Task<PagedResult<JobOpeningListDto>?> GetJobOpeningsAsync(int page = 1, int pageSize = 10);
	Task<JobOpeningDto?> GetJobOpeningByIdAsync(Guid id);
	Task<JobOpeningDto?> CreateJobOpeningAsync(CreateJobOpeningDto dto);
	Task<JobOpeningDto?> UpdateJobOpeningAsync(Guid id, UpdateJobOpeningDto dto);
	Task<bool> DeleteJobOpeningAsync(Guid id);
	Task<List<string>?> GetOpenJobTitlesAsync();
	Task<List<PositionSelectDto>?> GetPositionsByDepartmentAsync(Guid departmentId);

	Task<RecruitmentCandidateStatsDto?> GetCandidateStatsAsync(DateTime? todayUtcStart = null);
	Task<PagedResult<RecruitmentCandidateListDto>?> GetCandidatesAsync(RecruitmentCandidateFilterDto filter);
	Task<RecruitmentCandidateDetailDto?> GetCandidateAsync(Guid id);
	Task<RecruitmentCandidateDetailDto?> CreateApplicationAsync(CreateRecruitmentApplicationDto dto);
	Task<RecruitmentCandidateDetailDto?> TransitionStageAsync(Guid applicationId, TransitionRecruitmentStageDto dto);
	Task<RecruitmentCandidateDetailDto?> UpdateRecruiterNotesAsync(Guid applicationId, UpdateRecruiterNotesDto dto);
	Task<RecruitmentCandidateDetailDto?> SendToHrAsync(Guid applicationId);
	Task<EmployeeDto?> ConvertToEmployeeAsync(Guid applicationId);
	/// <summary>
	/// Both filters are optional strings that default to null.
	/// </summary>
	Task<List<RecruitmentPipelineColumnDto>?> GetPipelineAsync(string? search = null, string? stage = null);

	Task<PagedResult<RecruitmentInterviewRowDto>?> GetInterviewsAsync(RecruitmentInterviewFilterDto filter);
	/// <summary>
	/// Returns a nullable Guid, while CompleteInterviewAsync and CancelInterviewAsync return only a
	/// bool.
	/// </summary>
	Task<Guid?> ScheduleInterviewAsync(CreateRecruitmentInterviewDto dto);
	Task<bool> CompleteInterviewAsync(Guid interviewId, CompleteRecruitmentInterviewDto dto);
	Task<bool> CancelInterviewAsync(Guid interviewId);

	Task<RecruitmentHiredMetricsDto?> GetHiredMetricsAsync();
	Task<PagedResult<RecruitmentHiredRowDto>?> GetHiredAsync(RecruitmentHiredFilterDto filter);
}
