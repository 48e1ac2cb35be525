/*
 * Immutable record of four integer applicant counts, with no logic of its own.
 */
namespace HRSystem.Application.DTOs.Recruitment;

public record RecruitmentCandidateStatsDto(
    int TotalApplicants,
    int NewToday,
    int InInterview,
    int OffersSent
);
