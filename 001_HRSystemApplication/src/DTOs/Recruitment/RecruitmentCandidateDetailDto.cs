/*
 * Holds one recruitment candidate's full detail record, with the always-present fields listed
 * before the nullable optional ones.
 */
namespace HRSystem.Application.DTOs.Recruitment;

/// <summary>
/// Record equality compares the lists by reference, so two instances built with separate but
/// identical lists are unequal, and callers must pass arguments in this positional order.
/// </summary>
public record RecruitmentCandidateDetailDto(
    Guid Id,
    string Name,
    string Email,
    string AppliedJob,
    string CurrentStage,
    string CurrentStageLabel,
    DateTime AppliedDate,
    double Rating,
    string Initials,
    string AvatarColor,
    string Summary,
    List<string> Skills,
    List<ExperienceEntryDto> Experience,
    string? Phone,
    string? Location,
    string? LinkedIn,
    string? ProfessionalTitle,
    string? ApplicationSource,
    string? CurrentCompany,
    decimal? ExpectedSalaryMin,
    decimal? ExpectedSalaryMax,
    string? CvUrl,
    Guid? CvDocumentId,
    string? RecruiterNotes,
    List<RecruitmentInterviewHistoryItemDto> InterviewHistory);
