/*
 * Bundles the recruitment dashboard's four headline counts with its pipeline-stage, active-job and
 * upcoming-interview lists in one record.
 */
using System.Collections.Generic;

namespace HRSystem.Application.DTOs.Recruitment
{
    /// <summary>
    /// Record equality compares these lists by reference, not by their contents.
    /// </summary>
    public record RecruitmentDashboardDto(
        int OpenJobsCount,
        int TotalApplicantsCount,
        int ScheduledInterviewsCount,
        int NewHiresCount,
        List<RecruitmentPipelineStageDto> PipelineStages,
        List<RecruitmentActiveJobDto> ActiveJobs,
        List<RecruitmentUpcomingInterviewDto> UpcomingInterviews
    );
}
