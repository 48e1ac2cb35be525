/*
 * A scheduled interview for one application. It holds a start time, an optional end time, the
 * type, a meeting link or place, notes, interviewer ids, a status, and the interviewer's feedback
 * and rating.
 */
using HRSystem.Domain.Common;
using HRSystem.Domain.Enums;

namespace HRSystem.Domain.Entities;

/// <summary>
/// An interview scheduled for a recruitment application.
/// </summary>
public class RecruitmentInterview : BaseEntity
{
    public Guid RecruitmentApplicationId { get; set; }
    public RecruitmentApplication? RecruitmentApplication { get; set; }
    public string Title { get; set; } = string.Empty;
    public DateTime ScheduledStartUtc { get; set; }
    /// <summary>
    /// A null end means no end time has been set.
    /// </summary>
    public DateTime? ScheduledEndUtc { get; set; }
    public RecruitmentInterviewType InterviewType { get; set; }
    public string? MeetingLinkOrLocation { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Interviewers are held as bare employee ids, with no navigation properties.
    /// </summary>
    public List<Guid> InterviewerEmployeeIds { get; set; } = new();
    /// <summary>
    /// A new interview starts in Scheduled status.
    /// </summary>
    public RecruitmentInterviewStatus Status { get; set; } = RecruitmentInterviewStatus.Scheduled;
    public string? InterviewerFeedback { get; set; }
    public decimal? InterviewerRating { get; set; }
}
