/*
 * Creates, lists and updates in-app notifications for a user, reading the first settings row to
 * decide whether a notification is created at all. The listing methods clamp paging input, fetch
 * one page and a filtered count from the repository, and then look up per-user hidden flags for
 * only that page's ids before mapping to DTOs. The mobile inbox path also buckets items by
 * calendar day against one captured UTC instant and then reorders the buckets. Notifications with
 * a null UserId are shared, so read, hidden and deleted states for them are recorded per user,
 * while an owned notification's read state is changed on the entity itself. Each public method
 * catches exceptions, logs them and returns a failed Result instead of throwing.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Notification;
using HRSystem.Application.Interfaces;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

public class NotificationService : INotificationService
{
    private readonly INotificationRepository _notificationRepository;
    private readonly IRepository<Domain.Entities.NotificationSettings> _settingsRepository;
    private readonly ILogger<NotificationService> _logger;
    private readonly IUnitOfWork _unitOfWork;

    public NotificationService(INotificationRepository notificationRepository,
        IRepository<Domain.Entities.NotificationSettings> settingsRepository, ILogger<NotificationService> logger,
        IUnitOfWork unitOfWork)
    {
        _notificationRepository = notificationRepository;
        _settingsRepository = settingsRepository;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    public async Task<Result<NotificationDto>> CreateAsync(CreateNotificationDto dto)
    {
        try
        {
            // Drop the notification entirely when in-app notifications are turned off in settings.
            var settings = (await _settingsRepository.GetAllAsync()).FirstOrDefault() ??
                           new Domain.Entities.NotificationSettings();

            // When no settings row exists, a freshly constructed entity supplies the defaults, so
            // InAppEnabled then comes from that entity's own initial value.
            if (!settings.InAppEnabled)
            {
                _logger.LogDebug("In-app notifications are disabled; skipping notification: {Title}", dto.Title);
                // Returns success with a DTO whose id is Guid.Empty and for which no row was
                // added, so the empty id is the only sign that the notification was skipped.
                return Result<NotificationDto>.Success(new NotificationDto(
                    Guid.Empty, dto.Title, dto.Message, dto.Type, dto.ActionUrl,
                    false, null, DateTime.UtcNow,
                    dto.RelatedEntityType, dto.RelatedEntityId, false));
            }

            // If UserId is null the notification is shared, and the read, hide and delete methods
            // then record state per user instead of on this entity.
            var notification = new Domain.Entities.Notification
            {
                UserId = dto.UserId,
                Title = dto.Title,
                Message = dto.Message,
                Type = dto.Type,
                ActionUrl = dto.ActionUrl,
                IsRead = false,
                RelatedEntityType = dto.RelatedEntityType,
                RelatedEntityId = dto.RelatedEntityId
            };

            await _notificationRepository.AddAsync(notification);
            await _unitOfWork.SaveChangesAsync();

            // A newly created notification is not hidden for anyone yet, so false is passed as the
            // hidden flag.
            return Result<NotificationDto>.Success(Map(notification, false));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating notification");
            // GetBaseException gives the innermost exception's message, whereas the other methods
            // report the outer exception's message.
            return Result<NotificationDto>.Failure($"Error: {ex.GetBaseException().Message}");
        }
    }

    public async Task<Result<PagedResult<NotificationDto>>> GetForUserAsync(Guid userId,
        NotificationFilterDto filter)
    {
        try
        {
            // Out-of-range input falls back instead of failing: page 0 or -3 becomes 1, a pageSize
            // of 0 or 500 becomes 20, and values from 1 to 100 pass through unchanged.
            var page = filter.Page < 1 ? 1 : filter.Page;
            var pageSize = filter.PageSize is < 1 or > 100 ? 20 : filter.PageSize;
            // A null IsHidden counts as false, and the same value goes to both the page query and
            // the count so that total matches the filtered list.
            var isHidden = filter.IsHidden ?? false;

            var items = await _notificationRepository.GetForUserAsync(userId, filter.IsRead, filter.Type, page,
                pageSize, filter.Search, isHidden);
            var total = await _notificationRepository.CountForUserAsync(userId, filter.IsRead, filter.Type,
                filter.Search, isHidden);
            // Hidden state is looked up only for the ids on this page, giving the set that Map
            // checks for each item.
            var hiddenIds = await _notificationRepository.GetHiddenIdsAsync(userId, items.Select(i => i.Id));

            var dtos = items.Select(n => Map(n, hiddenIds.Contains(n.Id))).ToList();
            await _unitOfWork.SaveChangesAsync();

            // total is the full filtered count, not the length of this page, so clients can work
            // out how many pages exist.
            return Result<PagedResult<NotificationDto>>.Success(new PagedResult<NotificationDto>(dtos, total,
                page, pageSize));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting notifications for user {UserId}", userId);
            return Result<PagedResult<NotificationDto>>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<MobileNotificationInboxDto>> GetGroupedForUserAsync(Guid userId,
        NotificationFilterDto filter)
    {
        try
        {
            // Defaults to 50 notifications per call. Caller can page through with
            // page + pageSize for larger histories.
            var page = filter.Page < 1 ? 1 : filter.Page;
            // Uses the same clamping as the flat list but falls back to 50, so a pageSize of 0 or
            // 101 becomes 50.
            var pageSize = filter.PageSize is < 1 or > 100 ? 50 : filter.PageSize;
            var isHidden = filter.IsHidden ?? false;

            var items = await _notificationRepository.GetForUserAsync(userId, filter.IsRead, filter.Type, page,
                pageSize, filter.Search, isHidden);
            var total = await _notificationRepository.CountForUserAsync(userId, filter.IsRead, filter.Type,
                filter.Search, isHidden);
            // The unread count ignores the filter and the page and covers all of the user's
            // notifications.
            var unread = await _notificationRepository.CountUnreadAsync(userId);

            var hiddenIds = await _notificationRepository.GetHiddenIdsAsync(userId, items.Select(i => i.Id));

            // Date-boundary calculations are computed once per call; every notification in this batch is
            // bucketed against the same "now" snapshot so labels stay consistent if a notification spans
            // the today/yesterday boundary mid-fetch.
            var now = DateTime.UtcNow;
            // Day boundaries use the UTC date, so an item created at 23:30 UTC counts as TODAY
            // only until midnight UTC.
            var today = DateOnly.FromDateTime(now);
            // weekStart subtracts DayOfWeek, where Sunday is 0: on a Wednesday it goes back 3 days
            // to Sunday, and on a Sunday it equals today.
            var yesterday = today.AddDays(-1);
            // Start of the current week (Sunday-based).
            var weekStart = today.AddDays(-(int)today.DayOfWeek);

            // 1) Map every notification into the mobile item shape (includes relative time).
            var mobileItems = items
                .Select(n => MapMobile(n, now, today, yesterday, weekStart, hiddenIds.Contains(n.Id)))
                .ToList();

            // 2) Bucket them into groups.
            var groups = mobileItems
                .GroupBy(n => n.DateGroup)
                .Select(g => new MobileNotificationGroupedDto(g.Key, g.ToList()))
                .ToList();

            // 3) Order groups ("TODAY" → "YESTERDAY" → "THIS WEEK" → "OLDER").
            groups = OrderGroups(groups);

            await _unitOfWork.SaveChangesAsync();

            // isEmpty is total == 0 over the whole filtered set, so a page past the end returns no
            // groups while isEmpty stays false.
            return Result<MobileNotificationInboxDto>.Success(
                new MobileNotificationInboxDto(groups, total, unread, total == 0));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting grouped notifications for user {UserId}", userId);
            return Result<MobileNotificationInboxDto>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<int>> GetUnreadCountAsync(Guid userId)
    {
        try
        {
            var count = await _notificationRepository.CountUnreadAsync(userId);
            await _unitOfWork.SaveChangesAsync();
            return Result<int>.Success(count);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting unread notification count for user {UserId}", userId);
            return Result<int>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<bool>> MarkAsReadAsync(Guid notificationId, Guid userId)
    {
        try
        {
            var notification = await _notificationRepository.GetByIdAsync(notificationId);
            // A shared notification (null UserId) passes for any user, while one owned by someone
            // else gets the same "not found" failure as a missing id.
            if (notification == null || (notification.UserId != userId && notification.UserId != null))
                return Result<bool>.Failure("Notification not found");

            // One sent to everyone is read per user, so the shared entity is left unread.
            if (notification.UserId == null)
                await _notificationRepository.MarkReadForUserAsync(notificationId, userId);
            else
            {
                // For an owned notification the entity itself carries the read flag and its
                // timestamp.
                notification.IsRead = true;
                notification.ReadAt = DateTime.UtcNow;
                await _notificationRepository.UpdateAsync(notification);
            }
            await _unitOfWork.SaveChangesAsync();

            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error marking notification as read {NotificationId}", notificationId);
            return Result<bool>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<bool>> MarkAllAsReadAsync(Guid userId)
    {
        try
        {
            await _notificationRepository.MarkAllAsReadAsync(userId);
            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error marking all notifications as read for user {UserId}", userId);
            return Result<bool>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<bool>> SetHiddenAsync(Guid notificationId, Guid userId, bool isHidden)
    {
        try
        {
            var notification = await _notificationRepository.GetByIdAsync(notificationId);
            // Uses the same visibility rule as MarkAsReadAsync.
            if (notification == null || (notification.UserId != userId && notification.UserId != null))
                return Result<bool>.Failure("Notification not found");

            // Hidden state is stored per user even for owned notifications, which is why the
            // listing methods read it through GetHiddenIdsAsync.
            await _notificationRepository.SetHiddenForUserAsync(notificationId, userId, isHidden);
            await _unitOfWork.SaveChangesAsync();

            _logger.LogInformation("Notification {NotificationId} hidden={IsHidden} by user {UserId}",
                notificationId, isHidden, userId);

            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error setting hidden state for notification {NotificationId}", notificationId);
            return Result<bool>.Failure($"Error: {ex.Message}");
        }
    }

    public async Task<Result<bool>> DeleteForUserAsync(Guid notificationId, Guid userId)
    {
        try
        {
            var notification = await _notificationRepository.GetByIdAsync(notificationId);
            if (notification == null || (notification.UserId != userId && notification.UserId != null))
                return Result<bool>.Failure("Notification not found");

            // Deletion is recorded through SoftDeleteForUserAsync for this user, and the entity is
            // not removed here.
            await _notificationRepository.SoftDeleteForUserAsync(notificationId, userId);
            // Logged before SaveChangesAsync, so this line appears even if the save then throws.
            _logger.LogInformation("Notification {NotificationId} deleted by user {UserId}", notificationId, userId);
            await _unitOfWork.SaveChangesAsync();
            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting notification {NotificationId}", notificationId);
            return Result<bool>.Failure($"Error: {ex.Message}");
        }
    }

    /// <summary>
    /// isHidden comes from the per-user lookup, not from the entity.
    /// </summary>
    private static NotificationDto Map(Domain.Entities.Notification n, bool isHidden) => new(
        n.Id, n.Title, n.Message, n.Type, n.ActionUrl, n.IsRead, n.ReadAt, n.CreatedAt,
        n.RelatedEntityType, n.RelatedEntityId, isHidden);

    private static MobileNotificationItemDto MapMobile(Domain.Entities.Notification n, DateTime now,
        DateOnly today, DateOnly yesterday, DateOnly weekStart, bool isHidden)
    {
        var createdOnly = DateOnly.FromDateTime(n.CreatedAt);

        // The tests run in order, so today and yesterday never reach the week test. On Wednesday
        // the 10th, with weekStart on Sunday the 7th, Monday the 8th gives THIS WEEK and Saturday
        // the 6th gives OLDER. On a Monday, yesterday is weekStart, so THIS WEEK stays empty.
        var group = createdOnly == today ? "TODAY"
            : createdOnly == yesterday ? "YESTERDAY"
            : createdOnly >= weekStart ? "THIS WEEK"
            : "OLDER";

        return new MobileNotificationItemDto(
            n.Id,
            n.Title,
            n.Message,
            n.Type,
            n.Type.ToString(),
            n.ActionUrl,
            n.IsRead,
            n.CreatedAt,
            FormatRelativeTime(n.CreatedAt, now),
            group,
            n.RelatedEntityType,
            n.RelatedEntityId,
            isHidden);
    }

    /// <summary>
    /// Human-friendly relative-time string suitable for a mobile notifications inbox row.
    /// Buckets: under a minute → "Just now", minutes → "18 min ago", same day → "Today, 10:15 AM",
    /// previous day → "Yesterday, 10:15 AM", last 7 days → "Sat, 10:15 AM",
    /// older → "20 Apr 2026, 10:15 AM".
    /// </summary>
    private static string FormatRelativeTime(DateTime createdAt, DateTime now)
    {
        var diff = now - createdAt;

        // A future timestamp gives a negative diff and so also reads "Just now".
        if (diff.TotalMinutes < 1) return "Just now";
        // The cast truncates, so 18.9 minutes shows "18 min ago".
        if (diff.TotalMinutes < 60) return $"{(int)diff.TotalMinutes} min ago";

        var createdDate = DateOnly.FromDateTime(createdAt);
        var nowDate = DateOnly.FromDateTime(now);
        // hh and tt give a 12-hour clock with an AM/PM designator.
        var timeText = createdAt.ToString("hh:mm tt");

        // Reached only at 60 minutes or more, so an item 90 minutes old from earlier the same day
        // reads "Today, …".
        if (createdDate == nowDate) return $"Today, {timeText}";
        if (createdDate == nowDate.AddDays(-1)) return $"Yesterday, {timeText}";
        // Uses elapsed time, not calendar days: 6 days 23 hours shows the abbreviated weekday,
        // while 7 days or more falls through to the full date.
        if (diff.TotalDays < 7) return $"{createdAt:ddd}, {timeText}";

        return createdAt.ToString("dd MMM yyyy, hh:mm tt");
    }

    /// <summary>
    /// Sorts groups into display order: TODAY → YESTERDAY → THIS WEEK → OLDER.
    /// </summary>
    private static List<MobileNotificationGroupedDto> OrderGroups(List<MobileNotificationGroupedDto> groups)
    {
        // The lookup ignores case, so "today" also maps to 0.
        var order = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["TODAY"] = 0,
            ["YESTERDAY"] = 1,
            ["THIS WEEK"] = 2,
            ["OLDER"] = 3,
        };

        // Labels missing from the table get 99 and sort last, and because OrderBy is stable,
        // groups with equal keys keep their GroupBy order.
        return groups
            .OrderBy(g => order.TryGetValue(g.GroupLabel, out var idx) ? idx : 99)
            .ToList();
    }
}
