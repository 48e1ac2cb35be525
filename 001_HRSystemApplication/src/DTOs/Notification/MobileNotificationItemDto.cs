using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Notification;

/// <summary>
/// Compact item DTO for mobile rendering, carrying display-ready text
/// such as the relative time and the date group label.
/// </summary>
public record MobileNotificationItemDto(
    Guid Id,
    string Title,
    string Message,
    NotificationType Type,
    string TypeName,
    string ActionUrl,
    bool IsRead,
    DateTime CreatedAt,
    string RelativeTime,
    string DateGroup,
    string? RelatedEntityType,
    Guid? RelatedEntityId,
    bool IsHidden = false);

/// <summary>
/// A single date-group bucket containing notification items.
/// </summary>
public record MobileNotificationGroupedDto(
    string GroupLabel,
    IReadOnlyList<MobileNotificationItemDto> Items);

/// <summary>
/// Top-level inbox response: date-bucketed notifications with group labels and counts.
/// </summary>
public record MobileNotificationInboxDto(
    IReadOnlyList<MobileNotificationGroupedDto> Groups,
    int TotalCount,
    int UnreadCount,
    bool IsEmpty);
