/*
 * Declares positional records carrying recruitment candidate and interview data; record equality
 * compares most members by value, but List members only by reference.
 */
namespace HRSystem.Application.DTOs.Recruitment;

public record ExperienceEntryDto(
    string Title, string Company, string Location, string Period, List<string> Bullets);

/// <summary>
/// Any nullable member, such as CvUrl or CvDocumentId, may be null regardless of the others.
/// </summary>
public record RecruitmentCandidateListDto(
    Guid Id, string Name, string Email,
    string? AppliedJob,
    string CurrentStage, string CurrentStageLabel,
    DateTime AppliedDate, double Rating,
    string Initials, string AvatarColor,
    string? ProfessionalTitle, string? CvUrl, Guid? CvDocumentId);

/// <summary>
/// ScheduledEndUtc, InterviewerRating and InterviewerFeedback are nullable, so consumers must
/// handle each being absent.
/// </summary>
public record RecruitmentInterviewHistoryItemDto(
    Guid InterviewId,
    string Title,
    string InterviewTypeLabel,
    string StatusLabel,
    DateTime ScheduledStartUtc,
    DateTime? ScheduledEndUtc,
    List<RecruitmentInterviewerSummaryDto> Interviewers,
    decimal? InterviewerRating,
    string? InterviewerFeedback);
