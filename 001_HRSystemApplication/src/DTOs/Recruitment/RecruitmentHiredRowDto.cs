namespace HRSystem.Application.DTOs.Recruitment;

/// <summary>One hired candidate with the onboarding state the list shows.</summary>
public record RecruitmentHiredRowDto(
    Guid ApplicationId,
    string Name,
    string Email,
    string JobTitle,
    string Department,
    string Initials,
    string AvatarColor,
    string OnboardingStatus,
    string OnboardingStatusLabel,
    DateTime? HireDate);

/// <summary>Omitted filters arrive as null or "All", which both mean no filter.</summary>
public record RecruitmentHiredFilterDto
{
    public int Page { get; init; } = 1;
    public int PageSize { get; init; } = 10;
    public string? Search { get; init; }
    public string? OnboardingStatus { get; init; }
    public string? JobTitle { get; init; }
    public string? DateRange { get; init; }
}
