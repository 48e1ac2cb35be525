using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Notification;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Per-user notification operations. Each call returns a Result wrapper.
/// </summary>
public interface INotificationService
{
    Task<Result<NotificationDto>> CreateAsync(CreateNotificationDto dto);

    /// <summary>Paginated notifications for a specific user.</summary>
    Task<Result<PagedResult<NotificationDto>>> GetForUserAsync(Guid userId, NotificationFilterDto filter);

    /// <summary>Mobile/admin grouped inbox by Today, Yesterday, and recent dates.</summary>
    Task<Result<MobileNotificationInboxDto>> GetGroupedForUserAsync(Guid userId, NotificationFilterDto filter);

    Task<Result<int>> GetUnreadCountAsync(Guid userId);

    /// <summary>
    /// Takes the user id as well as the notification id, so the change is made on that user's
    /// behalf.
    /// </summary>
    Task<Result<bool>> MarkAsReadAsync(Guid notificationId, Guid userId);

    /// <summary>Marks all of a user&apos;s unread notifications as read.</summary>
    Task<Result<bool>> MarkAllAsReadAsync(Guid userId);

    /// <summary>Shows or hides a notification only for the supplied user.</summary>
    Task<Result<bool>> SetHiddenAsync(Guid notificationId, Guid userId, bool isHidden);

    /// <summary>
    /// Per-user delete, separate from hiding through SetHiddenAsync.
    /// </summary>
    Task<Result<bool>> DeleteForUserAsync(Guid notificationId, Guid userId);
}
