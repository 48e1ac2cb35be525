namespace HRSystem.Application.DTOs.Performance;

/// <summary>
/// Profile avatar data for a pending reviewer on the performance dashboard
/// </summary>
public record PendingReviewerAvatarDto(
    /// <summary>
    /// Reviewer display name
    /// </summary>
    string DisplayName,

    /// <summary>
    /// Initials used as fallback when no profile picture is set
    /// </summary>
    string Initials,

    /// <summary>
    /// Profile picture URL, or null to display the initials fallback
    /// </summary>
    string? ProfilePictureUrl
);
