/*
 * Reads and changes notifications as one user sees them: their own plus those sent to everyone
 * (UserId null), less the ones that user deleted. Query builds the shared filter, and Page adds
 * the newest-first order and the slice. A sent-to-everyone notification gets its read, hidden and
 * deleted facts from NotificationUserState rows, joined in as subqueries. SetStateAsync changes
 * those markers, creating a user's row when it is first needed and saving once. MarkReadAsync
 * changes a notification's own read flag with a direct database update that skips the change
 * tracker. With no user, the user filters are dropped and every notification is reached.
 */
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Notification;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;
using HRSystem.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRSystem.Infrastructure.Repositories;

/// <summary>
/// Notifications a user sees (their own and those sent to everyone, newest first), with per-user
/// hidden and deleted markers, and the read marker of one sent to everyone, kept as
/// <see cref="NotificationUserState"/> rows.
/// </summary>
public class NotificationRepository : Repository<Notification>, INotificationRepository
{
    public NotificationRepository(TenantDbContext context) : base(context) { }

    /// <summary>
    /// Filters and slices in the database, then fetches this user's read times for only the page's
    /// ids in a second query, so that lookup never grows past pageSize rows.
    /// </summary>
    public async Task<List<Notification>> GetForUserAsync(Guid userId, bool? isRead, NotificationType? type, int page,
        int pageSize, string? search = null, bool? isHidden = null)
    {
        var query = Query(userId, isRead, type, search, isHidden);
        // Untracked, so this user's read state set on the copies below is never saved for everyone.
        var items = await Page(query, page, pageSize).AsNoTracking().ToListAsync();
        var ids = items.Select(n => n.Id).ToList();
        var readAt = await Context.Set<NotificationUserState>()
            .Where(s => s.UserId == userId && s.ReadAt != null && ids.Contains(s.NotificationId))
            .ToDictionaryAsync(s => s.NotificationId, s => s.ReadAt);
        // Only a sent-to-everyone notification takes its read state from the user's row; one
        // addressed to a single user keeps its own IsRead and ReadAt.
        foreach (var notification in items.Where(n => n.UserId == null && readAt.ContainsKey(n.Id)))
            (notification.IsRead, notification.ReadAt) = (true, readAt[notification.Id]);
        return items;
    }

    public async Task<int> CountForUserAsync(Guid userId, bool? isRead, NotificationType? type, string? search = null,
        bool? isHidden = null) =>
        await Query(userId, isRead, type, search, isHidden).CountAsync();

    public Task<int> CountUnreadAsync(Guid userId) => GetUnreadCountAsync(userId);

    /// <summary>
    /// A detached entity, such as one read by GetForUserAsync, is attached with Update so all its
    /// columns are written; one already tracked is saved through its recorded changes, all in one
    /// SaveChangesAsync.
    /// </summary>
    public async Task UpdateRangeAsync(IEnumerable<Notification> notifications)
    {
        foreach (var notification in notifications.Where(n => Context.Entry(n).State == EntityState.Detached))
            Set.Update(notification);
        await Context.SaveChangesAsync();
    }

    /// <summary>
    /// Tracked, newest first, capped at take rows; a null userId lists every notification and a
    /// null isRead skips the read filter.
    /// </summary>
    public async Task<List<Notification>> GetByUserAsync(Guid? userId, bool? isRead = null, int take = 50)
    {
        var query = Query(userId, isRead, null, null, null);
        return await query.OrderByDescending(n => n.CreatedAt).Take(take).ToListAsync();
    }

    public async Task<PagedResult<Notification>> GetPagedAsync(Guid? userId, NotificationFilterDto filter)
    {
        // Out-of-range paging falls back: page 0 or -3 becomes 1, and a pageSize of 0 becomes 20.
        var page = Math.Max(filter.Page, 1);
        var pageSize = filter.PageSize < 1 ? 20 : filter.PageSize;
        var query = Query(userId, filter.IsRead, filter.Type, filter.Search, filter.IsHidden);
        // Counted on the filtered query before paging, so the total is all matches, not this page.
        var total = await query.CountAsync();
        var items = await Page(query, page, pageSize).ToListAsync();
        return new PagedResult<Notification>(items, total, page, pageSize);
    }

    public async Task<int> GetUnreadCountAsync(Guid? userId) =>
        await Query(userId, false, null, null, null).CountAsync();

    /// <summary>
    /// Sets the notification's own IsRead flag by id, which is what every recipient of that row
    /// sees.
    /// </summary>
    public Task MarkAsReadAsync(IEnumerable<Guid> ids)
    {
        var idList = ids.ToList();
        return MarkReadAsync(Set.Where(n => idList.Contains(n.Id)));
    }

    public async Task MarkAllAsReadAsync(Guid? userId)
    {
        // Unread uses the same per-user rule as the counts, so a sent-to-everyone notification
        // this user already read is left alone.
        var unread = Query(userId, false, null, null, null);
        if (userId is { } id)
        {
            // One sent to everyone is marked read for this user alone.
            var now = DateTime.UtcNow;
            // The ids are loaded before unread is narrowed below; ??= keeps an earlier read time
            // instead of overwriting it.
            await SetStateAsync(await unread.Where(n => n.UserId == null).Select(n => n.Id).ToListAsync(), id,
                state => state.ReadAt ??= now);
            // What remains is this user's own notifications, whose shared IsRead flag affects
            // nobody else.
            unread = unread.Where(n => n.UserId != null);
        }
        // With no user, unread was never split, so every notification unread by its own flag is
        // updated, those sent to everyone included.
        await MarkReadAsync(unread);
    }

    /// <summary>
    /// ??= makes repeat calls keep the first read time.
    /// </summary>
    public Task MarkReadForUserAsync(Guid notificationId, Guid userId) =>
        SetStateAsync([notificationId], userId, state => state.ReadAt ??= DateTime.UtcNow);

    /// <summary>
    /// The row stays; Query filters the notification out for this user only.
    /// </summary>
    public Task SoftDeleteForUserAsync(Guid notificationId, Guid userId) =>
        SetStateAsync([notificationId], userId, state => state.IsDeleted = true);

    public async Task<HashSet<Guid>> GetHiddenIdsAsync(Guid userId, IEnumerable<Guid> notificationIds)
    {
        var ids = notificationIds.ToList();
        // Only ids both hidden for the user and in the given list come back; repeated input ids
        // collapse in the set.
        return (await HiddenIds(userId).Where(id => ids.Contains(id)).ToListAsync()).ToHashSet();
    }

    /// <summary>
    /// Unhiding a notification the user never touched still creates a row, with IsHidden false.
    /// </summary>
    public Task SetHiddenForUserAsync(Guid notificationId, Guid userId, bool isHidden) =>
        SetStateAsync([notificationId], userId, state => state.IsHidden = isHidden);

    /// <summary>Changes this user's state on each notification, making the rows that don't exist yet; one save.</summary>
    private async Task SetStateAsync(List<Guid> notificationIds, Guid userId, Action<NotificationUserState> change)
    {
        var states = Context.Set<NotificationUserState>();
        // Loaded tracked, so the change applied below is picked up by the save.
        var existing = await states.Where(s => s.UserId == userId && notificationIds.Contains(s.NotificationId)).ToListAsync();
        // Except also drops repeated ids, so [a, a] with no row yet creates one row, not two;
        // ToList fixes the set before states.Add runs.
        foreach (var notificationId in notificationIds.Except(existing.Select(s => s.NotificationId)).ToList())
        {
            var state = new NotificationUserState { NotificationId = notificationId, UserId = userId };
            states.Add(state);
            existing.Add(state);
        }
        // The change runs on old and new rows alike; an empty id list adds and changes nothing.
        existing.ForEach(change);
        await Context.SaveChangesAsync();
    }

    /// <summary>
    /// With a user: that user's and everyone's notifications, less those the user deleted; hidden
    /// ones only when isHidden is null or matches. Without a user: every notification.
    /// </summary>
    private IQueryable<Notification> Query(Guid? userId, bool? isRead, NotificationType? type,
        string? search, bool? isHidden)
    {
        IQueryable<Notification> query = Set;
        // Deleted and hidden exclusions exist only with a user.
        if (userId is { } id)
        {
            var deleted = DeletedIds(id);
            query = query.Where(n => (n.UserId == id || n.UserId == null) && !deleted.Contains(n.Id));
            if (isHidden.HasValue)
            {
                var hidden = HiddenIds(id);
                query = isHidden.Value
                    ? query.Where(n => hidden.Contains(n.Id))
                    : query.Where(n => !hidden.Contains(n.Id));
            }
        }
        if (isRead.HasValue)
        {
            var read = ReadIds(userId ?? Guid.Empty);
            // Read means the notification's own flag is set or, for one sent to everyone, this
            // user has a row with ReadAt; comparing to isRead lets one expression serve both true
            // and false.
            query = query.Where(n => (n.IsRead || (n.UserId == null && read.Contains(n.Id))) == isRead.Value);
        }
        if (type.HasValue)
            query = query.Where(n => n.Type == type.Value);
        if (!string.IsNullOrWhiteSpace(search))
        {
            var term = search.Trim();
            query = query.Where(n => n.Title.Contains(term) || n.Message.Contains(term));
        }
        return query;
    }

    /// <summary>
    /// Id breaks CreatedAt ties so pages don't overlap or skip rows; page 3 with pageSize 20 skips
    /// 40 and takes 20, and a page below 1 reads as 1.
    /// </summary>
    private static IQueryable<Notification> Page(IQueryable<Notification> query, int page, int pageSize) =>
        query.OrderByDescending(n => n.CreatedAt).ThenBy(n => n.Id)
            .Skip((Math.Max(page, 1) - 1) * pageSize)
            .Take(pageSize);

    /// <summary>
    /// One UPDATE in the database: only rows not yet read change, so an earlier ReadAt survives,
    /// and all updated rows share one timestamp; entities already tracked are not refreshed.
    /// </summary>
    private static Task MarkReadAsync(IQueryable<Notification> query)
    {
        var now = DateTime.UtcNow;
        return query.Where(n => !n.IsRead).ExecuteUpdateAsync(s => s
            .SetProperty(n => n.IsRead, true)
            .SetProperty(n => n.ReadAt, now));
    }

    /// <summary>
    /// These return unexecuted id queries, composed into Query as subqueries.
    /// </summary>
    private IQueryable<Guid> HiddenIds(Guid userId) =>
        Context.Set<NotificationUserState>().Where(s => s.UserId == userId && s.IsHidden).Select(s => s.NotificationId);

    private IQueryable<Guid> ReadIds(Guid userId) =>
        Context.Set<NotificationUserState>().Where(s => s.UserId == userId && s.ReadAt != null).Select(s => s.NotificationId);

    private IQueryable<Guid> DeletedIds(Guid userId) =>
        Context.Set<NotificationUserState>().Where(s => s.UserId == userId && s.IsDeleted).Select(s => s.NotificationId);
}
