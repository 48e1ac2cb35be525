namespace HRSystem.Application.DTOs.Recruitment;

/// <summary>One row of the interviews list; the labels are ready to show.</summary>
public record RecruitmentInterviewRowDto(
    Guid Id,
    Guid ApplicationId,
    string CandidateName,
    string JobTitle,
    string DateTimeRangeLabel,
    string InterviewTypeLabel,
    string StatusLabel,
    List<RecruitmentInterviewerSummaryDto> Interviewers);

/// <summary>Omitted filters arrive as null or "All", which both mean no filter.</summary>
public record RecruitmentInterviewFilterDto
{
    public int Page { get; init; } = 1;
    public int PageSize { get; init; } = 10;
    public string? Search { get; init; }
    public string? Status { get; init; }
    public string? InterviewType { get; init; }
    public string? JobTitle { get; init; }
}
