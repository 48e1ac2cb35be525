/*
 * Holds one candidate's application to a JobOpening: contact and profile details, skills,
 * experience, rating, expected salary range and CV references. It also carries the pipeline stage
 * with its timestamps, an onboarding status, a hand-off time and the id of the employee record the
 * candidate became. The application's interviews are kept as RecruitmentInterview rows.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

/// <summary>
/// A candidate's application to a job opening.
/// </summary>
public class RecruitmentApplication : BaseEntity
{
    public Guid JobOpeningId { get; set; }
    public JobOpening? JobOpening { get; set; }
    public string FullName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string? Phone { get; set; }
    public string? LinkedInUrl { get; set; }
    public string? Location { get; set; }
    public string? ProfessionalTitle { get; set; }
    public string? Summary { get; set; }
    /// <summary>
    /// Skills is an in-memory list of strings; how it is stored is left to the persistence mapping.
    /// </summary>
    public List<string> Skills { get; set; } = new();
    /// <summary>The CV's experience entries as JSON.</summary>
    public string? ExperienceJson { get; set; }
    public decimal Rating { get; set; }
    public string? AvatarColor { get; set; }
    public string? ApplicationSource { get; set; }
    public string? CurrentCompany { get; set; }
    /// <summary>
    /// Both salary bounds are optional, and nothing here checks one against the other.
    /// </summary>
    public decimal? ExpectedSalaryMin { get; set; }
    public decimal? ExpectedSalaryMax { get; set; }
    /// <summary>
    /// The CV can be referenced by CvUrl, by CvDocumentId or by both, since the two are independent
    /// fields.
    /// </summary>
    public string? CvUrl { get; set; }
    public Guid? CvDocumentId { get; set; }
    public string? RecruiterNotes { get; set; }
    /// <summary>
    /// A new application starts in the Applied stage.
    /// </summary>
    public RecruitmentApplicationStage Stage { get; set; } = RecruitmentApplicationStage.Applied;
    /// <summary>
    /// The default is taken when the object is constructed, not when it is saved.
    /// </summary>
    public DateTime AppliedAt { get; set; } = DateTime.UtcNow;
    public DateTime? HiredAt { get; set; }
    /// <summary>Set once the candidate is hired.</summary>
    public RecruitmentOnboardingStatus? OnboardingStatus { get; set; }
    public DateTime? SentToHrAt { get; set; }
    public Guid? ConvertedEmployeeId { get; set; }
    public ICollection<RecruitmentInterview> Interviews { get; set; } = new List<RecruitmentInterview>();
}
