/*
 * Carries optional interviewer feedback text and an optional decimal rating.
 */
namespace HRSystem.Application.DTOs.Recruitment;

public record CompleteRecruitmentInterviewDto(
    string? InterviewerFeedback,
    decimal? InterviewerRating
);
