namespace HRSystem.Application.DTOs.Recruitment;

/// <summary>
/// The add-candidate form as the desktop client fills it; the server's request is
/// <see cref="CreateRecruitmentApplicationDto"/>.
/// </summary>
public record CreateCandidateDto
{
    public string FullName { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string? Phone { get; init; }
    public Guid? JobPostingId { get; init; }
    public string? RecruitmentSource { get; init; }
    public string? CurrentCompany { get; init; }
    public string? CvUrl { get; init; }
    public string? LinkedInUrl { get; init; }
    public decimal? ExpectedSalaryMin { get; init; }
    public decimal? ExpectedSalaryMax { get; init; }
    public List<string>? Skills { get; init; }
    public List<RecruitmentExperienceDto>? Experience { get; init; }
    public string? Notes { get; init; }
}

/// <summary>One experience line of the add-candidate form.</summary>
public record RecruitmentExperienceDto
{
    public string JobTitle { get; init; } = string.Empty;
    public string CompanyName { get; init; } = string.Empty;
    public string? DurationText { get; init; }
}

/// <summary>
/// What the client keeps of a candidate's detail after an action on it; any
/// <see cref="RecruitmentCandidateDetailDto"/> converts to it.
/// </summary>
public record RecruitmentCandidateDetailsDto(Guid Id, string Name, string CurrentStage)
{
    public static implicit operator RecruitmentCandidateDetailsDto?(RecruitmentCandidateDetailDto? detail) =>
        detail is null ? null : new(detail.Id, detail.Name, detail.CurrentStage);
}
