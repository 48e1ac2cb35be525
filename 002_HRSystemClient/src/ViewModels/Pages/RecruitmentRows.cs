namespace HRSystem.Client.ViewModels.Pages;

/// <summary>An interviewer chip picked in the move-stage or schedule forms.</summary>
public record InterviewerEmployeePick(Guid EmployeeId, string Name);

/// <summary>One row of the hired candidates table; its onboarding status decides the actions it allows.</summary>
public record HiredCandidateRecord
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Initials { get; init; } = string.Empty;
    public string AvatarColor { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string Job { get; init; } = string.Empty;
    public string Department { get; init; } = string.Empty;
    public DateTime HireDate { get; init; }
    public DateTime StartDate { get; init; }
    public string Status { get; init; } = string.Empty;
    public string OnboardingStatus { get; init; } = string.Empty;

    public bool CanSendToHr => string.Equals(OnboardingStatus, "Pending", StringComparison.OrdinalIgnoreCase);
    public bool CanConvertToEmployee => string.Equals(OnboardingStatus, "InProgress", StringComparison.OrdinalIgnoreCase);
}

/// <summary>One past interview of a candidate, with its reviewer and rating.</summary>
public record InterviewHistoryItem
{
    public string InterviewType { get; init; } = string.Empty;
    public double Rating { get; init; }
    public DateTime ReviewDate { get; init; }
    public string ReviewerName { get; init; } = string.Empty;
    public string ReviewerInitials { get; init; } = string.Empty;
    public string ReviewerAvatarColor { get; init; } = string.Empty;
    public string Feedback { get; init; } = string.Empty;
}

/// <summary>A candidate's application offered in the schedule-interview form.</summary>
public record ScheduleApplicationOption
{
    public Guid ApplicationId { get; init; }
    public string CandidateName { get; init; } = string.Empty;
    public string JobTitle { get; init; } = string.Empty;

    public override string ToString() => $"{CandidateName} ({JobTitle})";
}
