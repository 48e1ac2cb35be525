/*
 * Immutable display records for a candidate profile page. CandidateRecord carries a candidate's
 * data and computes display strings, star counts and hex badge colors from its rating, date and
 * stage. Smaller records describe recruiter notes, page items and pipeline board columns, whose
 * count follows a live observable collection.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace HRSystem.Client.ViewModels.Pages;
public record CandidateRecord
{
    public Guid Id { get; init; }

    public required string Name { get; init; }

    public required string Email { get; init; }

    public required string AppliedJob { get; init; }

    public required string CurrentStage { get; init; }

    public required DateTime AppliedDate { get; init; }

    public required double Rating { get; init; }

    public required string Initials { get; init; }

    public required string AvatarColor { get; init; }

    public string AppliedDateDisplay => AppliedDate.ToString("MMM dd, yyyy");
    /// <summary>
    /// Rating is floored, so 3.7 gives 3 full stars and EmptyStars 5 - 3 = 2.
    /// </summary>
    public int  FullStars  => (int)Math.Floor(Rating);
    public int  EmptyStars => 5 - FullStars;

    /// <summary>
    /// Optional details fall back to empty text or fixed placeholder values when an initializer
    /// omits them.
    /// </summary>
    public string Summary { get; init; } = string.Empty;

    public List<string> Skills { get; init; } = new();

    public List<ExperienceEntry> Experience { get; init; } = new();

    public string Phone { get; init; } = string.Empty;

    public string Location { get; init; } = string.Empty;

    public string LinkedIn { get; init; } = string.Empty;

    public string Source { get; init; } = "LinkedIn";

    public string ExpectedSalary { get; init; } = "—";

    public string ResumeFileName { get; init; } = "Resume_CV.pdf";
    public string ResumeFileSize { get; init; } = "2.4 MB";
    public string ResumeUploadedAgo { get; init; } = "Uploaded recently";

    public List<InterviewHistoryItem> InterviewHistory { get; init; } = new();

    public string RatingDisplay => $"{Rating:F1} / 5";
    /// <summary>
    /// Stage checks compare exact, case-sensitive text, so "hired" does not match.
    /// </summary>
    public bool IsHiredStage => CurrentStage == "Hired";
    /// <summary>
    /// A stage not listed here, including empty text, gets the neutral slate colors. Offer and
    /// Hired share one green.
    /// </summary>
    public string StageBadgeBg => CurrentStage switch
    {
        "Applied"              => "#DBEAFE",
        "Screening"            => "#FEF3C7",
        "Technical Interview"  => "#EDE9FE",
        "HR Interview"         => "#FCE7F3",
        "Offer"                => "#D1FAE5",
        "Hired"                => "#D1FAE5",
        _                      => "#F1F5F9"
    };
    public string StageBadgeFg => CurrentStage switch
    {
        "Applied"              => "#1D4ED8",
        "Screening"            => "#B45309",
        "Technical Interview"  => "#6D28D9",
        "HR Interview"         => "#9D174D",
        "Offer"                => "#065F46",
        "Hired"                => "#065F46",
        _                      => "#64748B"
    };

    /// <summary>
    /// An empty history shows a dash instead of an average. Ratings 4 and 5 show "4.5".
    /// </summary>
    public string AvgInterviewRatingDisplay =>
        InterviewHistory.Count == 0 ? "—" : $"{InterviewHistory.Average(i => i.Rating):F1}";
}

public record RecruiterNoteItem(string Author, DateTime Date, string Text)
{
    public string DateDisplay => Date.ToString("MMM dd, yyyy");
}
public record RcPageItem(int? Number, bool IsActive);
/// <summary>
/// Count reads the collection on each access, so it reflects cards added or removed after
/// construction.
/// </summary>
public record PipelineBoardColumn(string StageKey, string Name, string Color,
    ObservableCollection<PipelineCandidateCard> Candidates)
{ public int Count => Candidates.Count; }
