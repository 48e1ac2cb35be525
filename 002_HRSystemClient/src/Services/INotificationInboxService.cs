/*
 * Inbox calls: paged notifications filterable by read and hidden state, the unread count, marking
 * one or all as read, and hiding or unhiding.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Notification;

namespace HRSystem.Client.Services;

public interface INotificationInboxService
{
    /// <summary>
    /// pageSize defaults to 50, and isRead and isHidden default to null.
    /// </summary>
    Task<PagedResult<NotificationDto>?> GetNotificationsAsync(int page = 1, int pageSize = 50, bool? isRead = null, bool? isHidden = null);
    Task<int> GetUnreadCountAsync();
    Task<bool> MarkAsReadAsync(Guid notificationId);
    Task<bool> MarkAllAsReadAsync();
    Task<bool> HideAsync(Guid notificationId);
    Task<bool> UnhideAsync(Guid notificationId);
}
