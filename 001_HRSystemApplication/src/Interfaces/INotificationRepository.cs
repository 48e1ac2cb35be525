using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Notification;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.Interfaces;

/// <summary>
/// Notification storage with per-user hidden markers, soft deletes and read markers on notifications sent to everyone.
/// </summary>
public interface INotificationRepository : IRepository<Notification>
{
    /// <summary>
    /// Takes page and pageSize but returns a plain list. Pair it with CountForUserAsync, using
    /// identical filters, to build page totals.
    /// </summary>
    Task<List<Notification>> GetForUserAsync(Guid userId, bool? isRead, NotificationType? type, int page, int pageSize, string? search = null, bool? isHidden = null);

    /// <summary>
    /// Use the same filter arguments as GetForUserAsync, or the counts and pages will disagree.
    /// </summary>
    Task<int> CountForUserAsync(Guid userId, bool? isRead, NotificationType? type, string? search = null, bool? isHidden = null);

    /// <summary>
    /// userId is required here, unlike GetUnreadCountAsync, which accepts null to count all users.
    /// </summary>
    Task<int> CountUnreadAsync(Guid userId);

    /// <summary>
    /// Bulk update of notifications the caller already holds.
    /// </summary>
    Task UpdateRangeAsync(IEnumerable<Notification> notifications);

    /// <summary>Returns notifications for a specific user. Pass null to return all (admin view).</summary>
    Task<List<Notification>> GetByUserAsync(Guid? userId, bool? isRead = null, int take = 50);

    /// <summary>
    /// Paginated notifications for a user or all users, optionally filtered by read state,
    /// system type, or hidden visibility.
    /// </summary>
    Task<PagedResult<Notification>> GetPagedAsync(Guid? userId, NotificationFilterDto filter);

    /// <summary>Returns unread (IsRead=false) count for a user. Pass null to count all users.</summary>
    Task<int> GetUnreadCountAsync(Guid? userId);

    /// <summary>Marks the specified notification IDs as read.</summary>
    Task MarkAsReadAsync(IEnumerable<Guid> ids);

    /// <summary>Marks all unread notifications for a user (those sent to everyone for that user alone), or for all users when null, as read.</summary>
    Task MarkAllAsReadAsync(Guid? userId);

    /// <summary>Marks a notification sent to everyone as read for one user alone.</summary>
    Task MarkReadForUserAsync(Guid notificationId, Guid userId);

    /// <summary>Soft deletes a notification for a specific user.</summary>
    Task SoftDeleteForUserAsync(Guid notificationId, Guid userId);

    /// <summary>Returns notification IDs that are hidden for the supplied user and notification IDs.</summary>
    Task<HashSet<Guid>> GetHiddenIdsAsync(Guid userId, IEnumerable<Guid> notificationIds);

    /// <summary>Creates or removes a per-user hidden marker for a notification.</summary>
    Task SetHiddenForUserAsync(Guid notificationId, Guid userId, bool isHidden);
}
