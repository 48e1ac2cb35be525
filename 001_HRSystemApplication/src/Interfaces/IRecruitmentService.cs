/*
 * Declares the recruitment use cases in four groups. These are job openings, candidate
 * applications and their stage changes, interview scheduling and completion, and hired-candidate
 * views that end in conversion to an employee. Every member returns a Result, so a failure comes
 * back as a value rather than through the method signature. Candidate-changing calls return the
 * candidate detail DTO so the caller can re-render from it.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Recruitment;

namespace HRSystem.Application.Interfaces;

public interface IRecruitmentService
{
    Task<Result<RecruitmentDashboardDto>> GetDashboardAsync();
    Task<Result<PagedResult<JobOpeningListDto>>> GetJobOpeningsPagedAsync(int page, int pageSize);
    Task<Result<JobOpeningDto>> GetJobOpeningByIdAsync(Guid id);
    Task<Result<JobOpeningDto>> CreateJobOpeningAsync(CreateJobOpeningDto dto);
    Task<Result<JobOpeningDto>> UpdateJobOpeningAsync(Guid id, UpdateJobOpeningDto dto);
    Task<Result<bool>> DeleteJobOpeningAsync(Guid id);
    Task<Result<PagedResult<RecruitmentCandidateListDto>>> GetCandidatesPagedAsync(RecruitmentCandidateFilterDto filter);
    /// <summary>
    /// todayUtcStart is nullable, so a caller may pass no day boundary.
    /// </summary>
    Task<Result<RecruitmentCandidateStatsDto>> GetCandidateStatsAsync(DateTime? todayUtcStart);
    Task<Result<RecruitmentCandidateDetailDto>> GetCandidateByIdAsync(Guid id);
    Task<Result<RecruitmentCandidateDetailDto>> CreateApplicationAsync(CreateRecruitmentApplicationDto dto);
    /// <summary>
    /// Stage transitions, notes updates and the sent-to-HR mark all return the candidate detail
    /// DTO.
    /// </summary>
    Task<Result<RecruitmentCandidateDetailDto>> TransitionApplicationStageAsync(Guid id, TransitionRecruitmentStageDto dto);
    Task<Result<RecruitmentCandidateDetailDto>> UpdateRecruiterNotesAsync(Guid id, UpdateRecruiterNotesDto dto);
    Task<Result<RecruitmentCandidateDetailDto>> MarkSentToHrAsync(Guid id);
    /// <summary>
    /// Scheduling returns the new interview's Guid, while completion and cancellation return only a
    /// bool.
    /// </summary>
    Task<Result<Guid>> ScheduleInterviewAsync(CreateRecruitmentInterviewDto dto);
    Task<Result<bool>> CompleteInterviewAsync(Guid interviewId, CompleteRecruitmentInterviewDto dto);
    Task<Result<bool>> CancelInterviewAsync(Guid interviewId);
    Task<Result<PagedResult<RecruitmentInterviewRowDto>>> GetInterviewsPagedAsync(RecruitmentInterviewFilterDto filter);
    /// <summary>
    /// Takes the same optional search and stage strings as the repository's GetForPipelineAsync and
    /// returns a list of column DTOs.
    /// </summary>
    Task<Result<List<RecruitmentPipelineColumnDto>>> GetPipelineAsync(string? search, string? stage);
    Task<Result<RecruitmentHiredMetricsDto>> GetHiredMetricsAsync();
    Task<Result<PagedResult<RecruitmentHiredRowDto>>> GetHiredPagedAsync(RecruitmentHiredFilterDto filter);
    Task<Result<List<string>>> GetOpenJobTitleOptionsAsync();
    /// <summary>
    /// Takes an application id and returns the resulting employee as an EmployeeDto.
    /// </summary>
    Task<Result<EmployeeDto>> ConvertToEmployeeAsync(Guid applicationId);
}
