using System.Collections.Generic;

namespace HRSystem.Application.DTOs.Recruitment
{
    /// <summary>
    /// Only the job, name and email are required; every other member may be left out (a form's
    /// blank fields arrive as null).
    /// </summary>
    public record CreateRecruitmentApplicationDto(
        System.Guid JobOpeningId,
        string FullName,
        string Email,
        string? Phone,
        string? LinkedInUrl,
        string? Location,
        string? ProfessionalTitle,
        string? Summary,
        List<string>? Skills,
        List<ExperienceEntryDto>? Experience,
        decimal Rating,
        string? AvatarColor,
        string? ApplicationSource,
        string? CurrentCompany,
        decimal? ExpectedSalaryMin,
        decimal? ExpectedSalaryMax,
        string? CvUrl,
        System.Guid? CvDocumentId,
        string? RecruiterNotes
    );

    public record RecruitmentCandidateFilterDto
    {
        public int Page { get; init; } = 1;
        public int PageSize { get; init; } = 10;
        public string? Search { get; init; }
        /// <summary>
        /// Omitted filters arrive as "All" rather than null.
        /// </summary>
        public string Stage { get; init; } = "All";
        public string DateRange { get; init; } = "All";
        public string JobTitle { get; init; } = "All";
    }
}
