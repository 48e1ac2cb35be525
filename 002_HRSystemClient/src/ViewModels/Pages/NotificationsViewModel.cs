/*
 * Backs the notifications page. It loads one page of up to 50 notifications from the inbox
 * service. Each notification becomes a display item with localized text, icon values and a list of
 * actions, and the items are bucketed into date groups held in _allGroups. The view binds to
 * FilteredGroups, which projects those groups through the selected filter on every read, so any
 * local change must be followed by RaiseListChanged to reach the bindings. Mark-as-read, hide and
 * dismiss patch the loaded items in place, recount the groups and broadcast a
 * NotificationsChangedMessage; mark-as-read and hide call the service first. Full reloads happen
 * on construction, paging, filter changes, language changes and company time-zone changes.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Controls;
using HRSystem.Client.Services;
using HRSystem.Application.DTOs.Notification;
using HRSystem.Domain.Enums;
using HRSystem.Client.ViewModels;
using HRSystem.Client.ViewModels.Navigation;

namespace HRSystem.Client.ViewModels.Pages;

public partial class NotificationsViewModel : ObservableObject, IRefreshable
{
    private readonly HRSystem.Client.Services.INotificationInboxService _notificationService;
    private readonly HRSystem.Client.Services.ICompanyTimeService _companyTime;
    /// <summary>
    /// Master copy of the current page's groups. Only GroupItems rebuilds it; the commands patch
    /// its items, and RefreshGroupCounts replaces or removes group entries.
    /// </summary>
    private readonly ObservableCollection<NotificationGroup> _allGroups = new();

    /// <summary>
    /// The filter drives both the server query in LoadNotificationsAsync and the client-side
    /// projection in FilteredGroups. Every dependent property is notified here because each one is
    /// computed from it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAllFilter))]
    [NotifyPropertyChangedFor(nameof(IsUnreadFilter))]
    [NotifyPropertyChangedFor(nameof(IsSystemUpdatesFilter))]
    [NotifyPropertyChangedFor(nameof(IsHiddenFilter))]
    [NotifyPropertyChangedFor(nameof(FilteredGroups))]
    [NotifyPropertyChangedFor(nameof(IsEmpty))]
    [NotifyPropertyChangedFor(nameof(HasNotifications))]
    private int _selectedFilter = 0; // 0 = All, 1 = Unread, 2 = System Updates, 3 = Hidden

    public bool IsAllFilter => SelectedFilter == 0;
    public bool IsUnreadFilter => SelectedFilter == 1;
    public bool IsSystemUpdatesFilter => SelectedFilter == 2;
    public bool IsHiddenFilter => SelectedFilter == 3;

    // ==================== HIDE / SHOW ====================

    private static void ApplyHiddenActions(NotificationItem item)
    {
        // Remove any existing hide/show action
        for (int i = item.Actions.Count - 1; i >= 0; i--)
        {
            // Walks backwards so RemoveAt does not skip the element that shifts into the removed
            // slot.
            var t = item.Actions[i].ActionType;
            if (t == NotifActionType.Hide || t == NotifActionType.Show)
                item.Actions.RemoveAt(i);
        }
        // Exactly one Hide or Show action is left at the end of the list, matching IsHidden, so
        // calling this again after a toggle never duplicates it.
        item.Actions.Add(item.IsHidden
            ? new NotifAction(Res("Notif_Show"), NotifActionType.Show, item.Id)
            : new NotifAction(Res("Notif_Hide"), NotifActionType.Hide, item.Id));
    }

    /// <summary>
    /// Toggles the hidden state on the server, then mirrors it on the loaded item. The item stays
    /// in _allGroups, and FilteredGroups moves it between the Hidden view and the other views.
    /// </summary>
    private async Task SetHiddenAsync(string id, bool hidden)
    {
        // An id that is not a GUID, or a failed service call, ends here with no local change.
        if (!Guid.TryParse(id, out var guid)) return;

        bool success = hidden
            ? await _notificationService.HideAsync(guid)
            : await _notificationService.UnhideAsync(guid);

        if (!success) return;

        // Update the local item in place — no reload needed
        foreach (var group in _allGroups)
        {
            // Only the first match is updated; ids are compared as the strings produced by
            // Guid.ToString in MapDtoToItem.
            var item = group.Items.FirstOrDefault(i => i.Id == id);
            if (item is null) continue;

            item.IsHidden = hidden;
            ApplyHiddenActions(item);
            break;
        }

        // Group counts and the computed list are refreshed because FilteredGroups is not notified
        // by item changes.
        RefreshGroupCounts();
        RaiseListChanged();
        // Tells other messenger listeners that the inbox changed.
        WeakReferenceMessenger.Default.Send(new NotificationsChangedMessage());
        _ = RefreshUnreadCountAsync(); // Hiding a notification may change the tray badge count
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PaginationInfo))]
    private int _currentPage = 1;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMultiplePages))]
    private int _totalPages = 1;

    public bool HasMultiplePages => TotalPages > 1;

    [ObservableProperty]
    private int _totalCount = 0;

    [ObservableProperty]
    private int _unreadCount = 0;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEmpty))]
    [NotifyPropertyChangedFor(nameof(HasNotifications))]
    private bool _isLoading = false;

    /// <summary>
    /// Stays false while loading, so the empty state shows only after a load ends with no group
    /// passing the current filter. Each read rebuilds FilteredGroups.
    /// </summary>
    public bool IsEmpty => !IsLoading && !FilteredGroups.Any();
    public bool HasNotifications => !IsEmpty;

    /// <summary>
    /// Example: CurrentPage 2 and TotalPages 5 give "Showing 2 of 5 pages"; TotalPages never drops
    /// below 1 after a successful load.
    /// </summary>
    public string PaginationInfo => $"Showing {CurrentPage} of {TotalPages} pages";

    public NotificationsViewModel(HRSystem.Client.Services.INotificationInboxService notificationService, HRSystem.Client.Services.ICompanyTimeService companyTime)
    {
        _notificationService = notificationService;
        _companyTime = companyTime;
        
        // Both subscriptions trigger a full reload because localized labels, date groups and
        // relative times are computed once, in MapDtoToItem.
        LocalizationManager.LanguageChanged += OnLanguageChanged;
        _companyTime.TimeZoneChanged += OnCompanyTimeZoneChanged;
        
        // The first load starts without being awaited; IsLoading reports its progress.
        _ = LoadNotificationsAsync();
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        // Recreate items with new localization
        _ = LoadNotificationsAsync();
    }

    private void OnCompanyTimeZoneChanged(object? sender, EventArgs e)
    {
        // Date groups and time-ago strings depend on the company time zone, so they are rebuilt by
        // reloading.
        _ = LoadNotificationsAsync();
    }

    /// <summary>
    /// Satisfies IRefreshable by running the same load as the command.
    /// </summary>
    public async Task RefreshAsync()
    {
        await LoadNotificationsAsync();
    }

    [RelayCommand]
    private async Task LoadNotificationsAsync()
    {
        // IsLoading is reset in finally, so an early return or an exception still clears it and
        // raises the list notifications.
        IsLoading = true;
        try
        {
            // Maps the filter to the query. Filter 1 asks only for unread items and 3 only for
            // hidden items. Filters 0, 2 and any other value ask for all non-hidden items, and
            // FilteredGroups narrows filter 2 to system updates on the client.
            bool? isRead = SelectedFilter == 1 ? false : null;
            bool isHidden = SelectedFilter == 3; // Show hidden for hidden filter, otherwise hide hidden

            // Requests the current page with a fixed page size of 50.
            var result = await _notificationService.GetNotificationsAsync(CurrentPage, 50, isRead, isHidden);
            // A null result or item list clears the groups; TotalCount and TotalPages keep their
            // previous values.
            if (result?.Items == null)
            {
                _allGroups.Clear();
                return;
            }

            TotalCount = result.TotalCount;
            // Clamped so an empty inbox still reports one page, which keeps NextPage inert and
            // PaginationInfo at "1 of 1".
            TotalPages = Math.Max(1, result.TotalPages);

            var items = result.Items.Select(MapDtoToItem).ToList();
            // Hide/Show actions are appended after BuildActions has run, so they always sit last.
            foreach (var item in items)
                ApplyHiddenActions(item);
            GroupItems(items);

            // The unread badge count is fetched separately and not awaited, since the page shows
            // only one filtered slice.
            _ = RefreshUnreadCountAsync();
        }
        catch (Exception)
        {
        }
        finally
        {
            IsLoading = false;
            RaiseListChanged();
        }
    }

    /// <summary>
    /// FilteredGroups, IsEmpty and HasNotifications are computed, so any change to _allGroups or
    /// its items needs this call to reach the bindings.
    /// </summary>
    private void RaiseListChanged()
    {
        OnPropertyChanged(nameof(FilteredGroups));
        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged(nameof(HasNotifications));
    }

    private async Task RefreshUnreadCountAsync()
    {
        try { UnreadCount = await _notificationService.GetUnreadCountAsync(); }
        catch { /* non-fatal — badge count will refresh on next notification or tap */ }
    }

    /// <summary>
    /// Builds a display item. Title and body are translated for the current culture, while
    /// BuildActions and IsSystemUpdate read the untranslated backend title.
    /// </summary>
    private NotificationItem MapDtoToItem(NotificationDto dto)
    {
        var (iconPath, iconBg, color, iconW, iconH) = MapTypeToIcon(dto.Type);
        var actions = BuildActions(dto);

        var culture = LocalizationManager.CurrentCulture;
        // IsSystemUpdate needs both the SystemUpdate type and "update" or "system" in the title,
        // ignoring case. GroupDate is the company-time date used to order groups.
        return new NotificationItem
        {
            Id = dto.Id.ToString(),
            IconPath = iconPath,
            IconWidth = iconW,
            IconHeight = iconH,
            IconBg = iconBg,
            IconColor = color,
            Title = HRSystem.Application.Common.Localization.BackendMessageLocalizer.TranslateNotificationTitle(dto.Title, culture),
            Body = HRSystem.Application.Common.Localization.BackendMessageLocalizer.TranslateNotificationMessage(dto.Message, culture),
            TimeAgo = FormatTimeAgo(dto.CreatedAt),
            DateGroup = GetDateGroup(dto.CreatedAt),
            GroupDate = _companyTime.ToCompanyTime(dto.CreatedAt).Date,
            IsSystemUpdate = dto.Type == NotificationType.SystemUpdate &&
                             (dto.Title.Contains("update", StringComparison.OrdinalIgnoreCase) ||
                              dto.Title.Contains("system", StringComparison.OrdinalIgnoreCase)),
            IsUnread = !dto.IsRead,
            IsHidden = dto.IsHidden,
            ActionUrl = dto.ActionUrl,
            Actions = new ObservableCollection<NotifAction>(actions)
        };
    }

    /// <summary>
    /// Looks up a localized string in the application resources. When there is no current
    /// application or the entry is not a string, the key itself is returned.
    /// </summary>
    private static string Res(string key)
        => System.Windows.Application.Current?.Resources[key] as string ?? key;

    /// <summary>
    /// Actions come in this order: View when ActionUrl is set, then at most one title-based action,
    /// then Mark as read for unread items, and Dismiss last. Example: an unread "Leave request"
    /// with a URL gets View, Approve, Reject, MarkAsRead, Dismiss.
    /// </summary>
    private static IReadOnlyList<NotifAction> BuildActions(NotificationDto dto)
    {
        var actions = new List<NotifAction>();
        var id = dto.Id.ToString();

        if (!string.IsNullOrWhiteSpace(dto.ActionUrl))
            actions.Add(new NotifAction(Res("Notif_View"), NotifActionType.ViewProfile, id, dto.ActionUrl));

        // Title checks run in order on the lowercased title, so a title containing both "payroll"
        // and "request" gets Approve and Reject, not ReviewPayroll.
        var titleLower = dto.Title?.ToLowerInvariant() ?? string.Empty;
        if (titleLower.Contains("leave") || titleLower.Contains("request"))
        {
            actions.Add(new NotifAction(Res("Notif_Approve"), NotifActionType.Approve, id));
            actions.Add(new NotifAction(Res("Notif_Reject"), NotifActionType.Reject, id));
        }
        else if (titleLower.Contains("payroll"))
        {
            actions.Add(new NotifAction(Res("Notif_ReviewPayroll"), NotifActionType.ReviewPayroll, id));
        }
        else if (titleLower.Contains("release") && !string.IsNullOrWhiteSpace(dto.ActionUrl))
        {
            // Release notes need a URL to open; without one, no title-based action is added.
            actions.Add(new NotifAction(Res("Notif_ReadNotes"), NotifActionType.ReadReleaseNotes, id, dto.ActionUrl));
        }

        if (!dto.IsRead)
            actions.Add(new NotifAction(Res("Notif_MarkAsRead"), NotifActionType.MarkAsRead, id));

        actions.Add(new NotifAction(Res("Notif_Dismiss"), NotifActionType.Dismiss, id));
        return actions;
    }

    private void GroupItems(List<NotificationItem> items)
    {
        // Groups are rebuilt from scratch on every load.
        _allGroups.Clear();

        // Groups by the date label, newest first by each group's latest GroupDate: Today, then
        // Yesterday, then older dates. Within a group, items keep the order returned by the
        // service.
        var groupedList = items
            .GroupBy(i => i.DateGroup)
            .OrderByDescending(g => g.Max(x => x.GroupDate))
            .ToList();

        foreach (var group in groupedList)
        {
            // NewCount counts unread items, hidden ones included.
            int newCount = group.Count(i => i.IsUnread);
            _allGroups.Add(new NotificationGroup(
                group.Key,
                newCount,
                new ObservableCollection<NotificationItem>(group)));
        }
    }

    /// <summary>
    /// Patches NewCount on groups after mark-as-read / dismiss without a full server reload.
    /// </summary>
    private void RefreshGroupCounts()
    {
        // Runs backwards so RemoveAt leaves the indexes still to visit unchanged.
        for (int i = _allGroups.Count - 1; i >= 0; i--)
        {
            var g = _allGroups[i];
            int newCount = g.Items.Count(item => item.IsUnread);

            // A group emptied by Dismiss is dropped.
            if (g.Items.Count == 0)
            {
                _allGroups.RemoveAt(i);
            }
            else if (g.NewCount != newCount)
            {
                // NotificationGroup is a record, so the count changes by replacing the entry; the
                // with copy keeps the same Items collection.
                _allGroups[i] = g with { NewCount = newCount };
            }
        }
    }

    private string GetDateGroup(DateTime date)
    {
        // Both sides are taken in company time, so the Today/Yesterday split follows the company
        // calendar rather than UTC.
        var day = _companyTime.ToCompanyTime(date).Date;
        var today = _companyTime.Now.Date;

        if (day == today) return Res("Notif_Today");
        if (day == today.AddDays(-1)) return Res("Notif_Yesterday");
        // Older days fall back to a full date in the current culture.
        return day.ToString("MMMM d, yyyy", System.Globalization.CultureInfo.CurrentCulture);
    }

    private static void RemoveMarkAsReadAction(NotificationItem item)
    {
        // Only the first MarkAsRead action is removed; BuildActions adds at most one.
        var markAsReadAction = item.Actions.FirstOrDefault(a => a.ActionType == NotifActionType.MarkAsRead);
        if (markAsReadAction != null)
        {
            item.Actions.Remove(markAsReadAction);
        }
    }

    private string FormatTimeAgo(DateTime timestamp)
    {
        // Both instants are compared in UTC. A timestamp in the future is clamped to zero and
        // shows as just now.
        var diff = _companyTime.UtcNow - _companyTime.ToUtc(timestamp);
        if (diff < TimeSpan.Zero) diff = TimeSpan.Zero;

        // Example: a 90-minute gap fails the minute checks and shows 1 from (int)TotalHours; 3.9
        // days shows 3; 8 days falls through to a short company-time date.
        if (diff.TotalMinutes < 1) return Res("Dash_JustNow");
        if (diff.TotalMinutes < 60) return string.Format(Res("Dash_MinutesAgo"), (int)diff.TotalMinutes);
        if (diff.TotalHours < 24) return string.Format(Res("Dash_HoursAgo"), (int)diff.TotalHours);
        if (diff.TotalDays < 7) return string.Format(Res("Dash_DaysAgo"), (int)diff.TotalDays);

        return _companyTime.ToCompanyTime(timestamp).ToString("MMM d", System.Globalization.CultureInfo.CurrentCulture);
    }

    private static (string iconPath, string iconBg, string iconColor, double iconW, double iconH) MapTypeToIcon(NotificationType type)
    {
        // Returns per-type icon geometry, background and foreground colors, and width and height.
        // The Release arm and the fallback arm carry the same values.
        return type switch
        {
            NotificationType.LeaveApproved => (
                "M6.45 10.95L11.7375 5.6625L10.6875 4.6125L6.45 8.85L4.3125 6.7125L3.2625 7.7625L6.45 10.95ZM7.5 15C6.4625 15 5.4875 14.8031 4.575 14.4094C3.6625 14.0156 2.86875 13.4812 2.19375 12.8062C1.51875 12.1312 0.984375 11.3375 0.590625 10.425C0.196875 9.5125 0 8.5375 0 7.5C0 6.4625 0.196875 5.4875 0.590625 4.575C0.984375 3.6625 1.51875 2.86875 2.19375 2.19375C2.86875 1.51875 3.6625 0.984374 4.575 0.590625C5.4875 0.196875 6.4625 -9.53674e-07 7.5 -9.53674e-07C8.5375 -9.53674e-07 9.5125 0.196875 10.425 0.590625C11.3375 0.984374 12.1313 1.51875 12.8063 2.19375C13.4813 2.86875 14.0156 3.6625 14.4094 4.575C14.8031 5.4875 15 6.4625 15 7.5C15 8.5375 14.8031 9.5125 14.4094 10.425C14.0156 11.3375 13.4813 12.1312 12.8063 12.8062C12.1313 13.4812 11.3375 14.0156 10.425 14.4094C9.5125 14.8031 8.5375 15 7.5 15ZM7.5 13.5C9.175 13.5 10.5938 12.9187 11.7563 11.7562C12.9188 10.5938 13.5 9.175 13.5 7.5C13.5 5.825 12.9188 4.40625 11.7563 3.24375C10.5938 2.08125 9.175 1.5 7.5 1.5C5.825 1.5 4.40625 2.08125 3.24375 3.24375C2.08125 4.40625 1.5 5.825 1.5 7.5C1.5 9.175 2.08125 10.5938 3.24375 11.7562C4.40625 12.9187 5.825 13.5 7.5 13.5Z",
                "#F0FDF4", "#16A34A", 20, 20
            ),
            NotificationType.PayrollDue => (
                "M10.5 15C10.5 15.4125 10.3531 15.7656 10.0594 16.0594C9.76562 16.3531 9.4125 16.5 9 16.5C8.5875 16.5 8.23438 16.3531 7.94063 16.0594C7.64688 15.7656 7.5 15.4125 7.5 15V9C7.5 8.5875 7.64688 8.23438 7.94063 7.94063C8.23438 7.64688 8.5875 7.5 9 7.5C9.4125 7.5 9.76562 7.64688 10.0594 7.94063C10.3531 8.23438 10.5 8.5875 10.5 9V15ZM9 6C8.5875 6 8.23438 5.85312 7.94063 5.55937C7.64688 5.26562 7.5 4.9125 7.5 4.5C7.5 4.0875 7.64688 3.73438 7.94063 3.44063C8.23438 3.14688 8.5875 3 9 3C9.4125 3 9.76562 3.14688 10.0594 3.44063C10.3531 3.73438 10.5 4.0875 10.5 4.5C10.5 4.9125 10.3531 5.26562 10.0594 5.55937C9.76562 5.85312 9.4125 6 9 6ZM9 19.5C7.7625 19.5 6.58438 19.1969 5.46563 18.5906C4.34688 17.9844 3.45313 17.1094 2.78438 15.9656C2.11563 14.8219 1.78125 13.575 1.78125 12.225C1.78125 10.875 2.11563 9.62813 2.78438 8.48438C3.45313 7.34063 4.34688 6.46563 5.46563 5.85938C6.58438 5.25313 7.7625 4.95 9 4.95C10.2375 4.95 11.4156 5.25313 12.5344 5.85938C13.6531 6.46563 14.5469 7.34063 15.2156 8.48438C15.8844 9.62813 16.2188 10.875 16.2188 12.225C16.2188 13.575 15.8844 14.8219 15.2156 15.9656C14.5469 17.1094 13.6531 17.9844 12.5344 18.5906C11.4156 19.1969 10.2375 19.5 9 19.5ZM9 18C9.975 18 10.8938 17.7469 11.7563 17.2406C12.6188 16.7344 13.3125 16.0312 13.8375 15.1312C14.3625 14.2313 14.625 13.2562 14.625 12.2062C14.625 11.1562 14.3625 10.1813 13.8375 9.28125C13.3125 8.38125 12.6188 7.67813 11.7563 7.17188C10.8938 6.66563 9.975 6.4125 9 6.4125C8.025 6.4125 7.10625 6.66563 6.24375 7.17188C5.38125 7.67813 4.6875 8.38125 4.1625 9.28125C3.6375 10.1813 3.375 11.1562 3.375 12.2062C3.375 13.2562 3.6375 14.2313 4.1625 15.1312C4.6875 16.0312 5.38125 16.7344 6.24375 17.2406C7.10625 17.7469 8.025 18 9 18Z",
                "#FFF7ED", "#EA580C", 20, 20
            ),
            NotificationType.LeaveRejected => (
                "M8.625 13.875H9.3375L11.6063 11.5875L11.2688 11.2312L10.9125 10.8937L8.625 13.1625V13.875ZM1.5 15C1.0875 15 0.734375 14.8531 0.440625 14.5594C0.146875 14.2656 0 13.9125 0 13.5V1.5C0 1.0875 0.146875 0.734374 0.440625 0.440624C0.734375 0.146874 1.0875 -9.53674e-07 1.5 -9.53674e-07H7.5L12 4.5V6.75H10.5V5.25H6.75V1.5H1.5V13.5H6V15H1.5ZM11.2688 11.2312L10.9125 10.8937L11.6063 11.5875L11.2688 11.2312Z",
                "#FEF2F2", "#EF4444", 20, 20
            ),
            NotificationType.Release => (
                "M11.6667 17.5C10.5139 17.5 9.53125 17.0938 8.71875 16.2812C7.90625 15.4688 7.5 14.4861 7.5 13.3333C7.5 12.1806 7.90625 11.1979 8.71875 10.3854C9.53125 9.57292 10.5139 9.16667 11.6667 9.16667C12.8194 9.16667 13.8021 9.57292 14.6146 10.3854C15.4271 11.1979 15.8333 12.1806 15.8333 13.3333C15.8333 14.4861 15.4271 15.4688 14.6146 16.2812C13.8021 17.0938 12.8194 17.5 11.6667 17.5ZM13.0625 15.3125L13.6458 14.7292L12.0833 13.1667V10.8333H11.25V13.5L13.0625 15.3125ZM1.66667 16.6667C1.20833 16.6667 0.815972 16.5035 0.489583 16.1771C0.163194 15.8507 0 15.4583 0 15V3.33333C0 2.875 0.163194 2.48264 0.489583 2.15625C0.815972 1.82986 1.20833 1.66667 1.66667 1.66667H5.14583C5.29861 1.18056 5.59722 0.78125 6.04167 0.46875C6.48611 0.15625 6.97222 0 7.5 0C8.05556 0 8.55208 0.15625 8.98958 0.46875C9.42708 0.78125 9.72222 1.18056 9.875 1.66667H13.3333C13.7917 1.66667 14.184 1.82986 14.5104 2.15625C14.8368 2.48264 15 2.875 15 3.33333V8.54167C14.75 8.36111 14.4861 8.20833 14.2083 8.08333C13.9306 7.95833 13.6389 7.84722 13.3333 7.75V3.33333H11.6667V5.83333H3.33333V3.33333H1.66667V15H6.08333C6.18056 15.3056 6.29167 15.5972 6.41667 15.875C6.54167 16.1528 6.69444 16.4167 6.875 16.6667H1.66667ZM7.5 3.33333C7.73611 3.33333 7.93403 3.25347 8.09375 3.09375C8.25347 2.93403 8.33333 2.73611 8.33333 2.5C8.33333 2.26389 8.25347 2.06597 8.09375 1.90625C7.93403 1.74653 7.73611 1.66667 7.5 1.66667C7.26389 1.66667 7.06597 1.74653 6.90625 1.90625C6.74653 2.06597 6.66667 2.26389 6.66667 2.5C6.66667 2.73611 6.74653 2.93403 6.90625 3.09375C7.06597 3.25347 7.26389 3.33333 7.5 3.33333Z",
                "#EFF6FF", "#074BB6", 22, 16
            ),
            _ => (
                "M11.6667 17.5C10.5139 17.5 9.53125 17.0938 8.71875 16.2812C7.90625 15.4688 7.5 14.4861 7.5 13.3333C7.5 12.1806 7.90625 11.1979 8.71875 10.3854C9.53125 9.57292 10.5139 9.16667 11.6667 9.16667C12.8194 9.16667 13.8021 9.57292 14.6146 10.3854C15.4271 11.1979 15.8333 12.1806 15.8333 13.3333C15.8333 14.4861 15.4271 15.4688 14.6146 16.2812C13.8021 17.0938 12.8194 17.5 11.6667 17.5ZM13.0625 15.3125L13.6458 14.7292L12.0833 13.1667V10.8333H11.25V13.5L13.0625 15.3125ZM1.66667 16.6667C1.20833 16.6667 0.815972 16.5035 0.489583 16.1771C0.163194 15.8507 0 15.4583 0 15V3.33333C0 2.875 0.163194 2.48264 0.489583 2.15625C0.815972 1.82986 1.20833 1.66667 1.66667 1.66667H5.14583C5.29861 1.18056 5.59722 0.78125 6.04167 0.46875C6.48611 0.15625 6.97222 0 7.5 0C8.05556 0 8.55208 0.15625 8.98958 0.46875C9.42708 0.78125 9.72222 1.18056 9.875 1.66667H13.3333C13.7917 1.66667 14.184 1.82986 14.5104 2.15625C14.8368 2.48264 15 2.875 15 3.33333V8.54167C14.75 8.36111 14.4861 8.20833 14.2083 8.08333C13.9306 7.95833 13.6389 7.84722 13.3333 7.75V3.33333H11.6667V5.83333H3.33333V3.33333H1.66667V15H6.08333C6.18056 15.3056 6.29167 15.5972 6.41667 15.875C6.54167 16.1528 6.69444 16.4167 6.875 16.6667H1.66667ZM7.5 3.33333C7.73611 3.33333 7.93403 3.25347 8.09375 3.09375C8.25347 2.93403 8.33333 2.73611 8.33333 2.5C8.33333 2.26389 8.25347 2.06597 8.09375 1.90625C7.93403 1.74653 7.73611 1.66667 7.5 1.66667C7.26389 1.66667 7.06597 1.74653 6.90625 1.90625C6.74653 2.06597 6.66667 2.26389 6.66667 2.5C6.66667 2.73611 6.74653 2.93403 6.90625 3.09375C7.06597 3.25347 7.26389 3.33333 7.5 3.33333Z",
                "#EFF6FF", "#074BB6", 22, 16
            ),
        };
    }

    // ==================== INTERACTIVE COMMANDS ====================

    [RelayCommand]
    private async Task MarkAllAsRead()
    {
        // Local items change only when the service reports success.
        if (await _notificationService.MarkAllAsReadAsync())
        {
            foreach (var group in _allGroups)
            {
                foreach (var item in group.Items)
                {
                    item.IsUnread = false;
                    RemoveMarkAsReadAction(item);
                }
            }
            // The badge is zeroed locally instead of being refetched.
            UnreadCount = 0;
            RefreshGroupCounts();
            RaiseListChanged();
            WeakReferenceMessenger.Default.Send(new NotificationsChangedMessage());
        }
    }


    [RelayCommand]
    private void Dismiss(string id)
    {
        // Removes the item from its loaded group only; no service call is made here.
        // RefreshGroupCounts then drops the group if it is left empty.
        foreach (var group in _allGroups)
        {
            var item = group.Items.FirstOrDefault(i => i.Id == id);
            if (item != null)
            {
                group.Items.Remove(item);
                break;
            }
        }
        RefreshGroupCounts();
        RaiseListChanged();
        WeakReferenceMessenger.Default.Send(new NotificationsChangedMessage());
    }

    [RelayCommand]
    private async Task MarkAsRead(string id)
    {
        // A non-GUID id is ignored.
        if (!Guid.TryParse(id, out var guid)) return;

        if (await _notificationService.MarkAsReadAsync(guid))
        {
            foreach (var group in _allGroups)
            {
                var item = group.Items.FirstOrDefault(i => i.Id == id);
                if (item != null)
                {
                    item.IsUnread = false;
                    RemoveMarkAsReadAction(item);
                    break;
                }
            }
            // Decremented locally and clamped at zero: 3 becomes 2 and 0 stays 0. This runs on
            // service success even if no loaded item matched.
            UnreadCount = Math.Max(0, UnreadCount - 1);
            RefreshGroupCounts();
            RaiseListChanged();
            WeakReferenceMessenger.Default.Send(new NotificationsChangedMessage());
        }
    }


    [RelayCommand]
    private void ExecuteAction(NotifAction action)
    {
        // Routes an action button. Navigation actions send NavigateToPageMessage, while state
        // actions hand off to the commands above without awaiting them.
        if (action == null) return;

        switch (action.ActionType)
        {
            case NotifActionType.ViewProfile:
                // URLs are matched by substring, "employee" before "leave". A URL with neither, or
                // no URL at all, also goes to the Employee page.
                if (!string.IsNullOrWhiteSpace(action.ActionUrl))
                {
                    // Determine navigate destination from ActionUrl
                    if (action.ActionUrl.Contains("employee", StringComparison.OrdinalIgnoreCase))
                    {
                        // For employee notification, navigate to the employee page
                        WeakReferenceMessenger.Default.Send(new NavigateToPageMessage(PageKey.Employee));
                        break;
                    }
                    if (action.ActionUrl.Contains("leave", StringComparison.OrdinalIgnoreCase))
                    {
                        WeakReferenceMessenger.Default.Send(new NavigateToPageMessage(PageKey.Leaves));
                        break;
                    }
                }
                WeakReferenceMessenger.Default.Send(new NavigateToPageMessage(PageKey.Employee));
                break;

            // Approve and Reject only open the Leaves page; nothing is sent to the service from
            // here.
            case NotifActionType.Approve:
            case NotifActionType.Reject:
                WeakReferenceMessenger.Default.Send(new NavigateToPageMessage(PageKey.Leaves));
                break;

            case NotifActionType.ReviewPayroll:
                WeakReferenceMessenger.Default.Send(new NavigateToPageMessage(PageKey.Payroll));
                break;

            case NotifActionType.ReadReleaseNotes:
                if (!string.IsNullOrWhiteSpace(action.ActionUrl))
                {
                    try
                    {
                        // Only absolute http or https URLs are passed to the shell; failures to
                        // launch are swallowed.
                        if (Uri.TryCreate(action.ActionUrl, UriKind.Absolute, out var releaseNotesUri) &&
                            (releaseNotesUri.Scheme == Uri.UriSchemeHttps || releaseNotesUri.Scheme == Uri.UriSchemeHttp))
                        {
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(releaseNotesUri.AbsoluteUri) { UseShellExecute = true });
                        }
                    }
                    catch { }
                }
                else
                {
                    // BuildActions only creates this action with a non-blank URL; without one, the
                    // notification is marked as read instead.
                    _ = MarkAsRead(action.NotificationId);
                }
                break;

            case NotifActionType.MarkAsRead:
                _ = MarkAsRead(action.NotificationId);
                break;

            case NotifActionType.Dismiss:
                Dismiss(action.NotificationId);
                break;

            // Hide and Show are fire-and-forget; SetHiddenAsync updates the list when the service
            // answers.
            case NotifActionType.Hide:
                _ = SetHiddenAsync(action.NotificationId, true);
                break;

            case NotifActionType.Show:
                _ = SetHiddenAsync(action.NotificationId, false);
                break;

            default:
                break;
        }
    }

    // ==================== PAGINATION & FILTER ====================

    [RelayCommand]
    private async Task PrevPage()
    {
        // The bounds keep the page within 1..TotalPages. The page number changes before the reload
        // so the query uses it.
        if (CurrentPage > 1)
        {
            CurrentPage--;
            await LoadNotificationsAsync();
        }
    }

    [RelayCommand]
    private async Task NextPage()
    {
        if (CurrentPage < TotalPages)
        {
            CurrentPage++;
            await LoadNotificationsAsync();
        }
    }

    [RelayCommand]
    private void SetFilter(string filter)
    {
        // The filter arrives as a string, and non-numeric input is ignored. The page resets to 1
        // because the new filter's result set has its own page count.
        if (int.TryParse(filter, out int parsed))
        {
            SelectedFilter = parsed;
            CurrentPage = 1;
            _ = LoadNotificationsAsync();
        }
    }

    public IEnumerable<NotificationGroup> FilteredGroups
    {
        get
        {
            // Recomputed on every read from _allGroups. Filter 1 keeps unread, 2 keeps system
            // updates, 3 keeps hidden, and anything else keeps all non-hidden items. Hidden items
            // are excluded except under filter 3.
            return SelectedFilter switch
            {
                1 => Project(i => i.IsUnread && !i.IsHidden),
                2 => Project(i => i.IsSystemUpdate && !i.IsHidden),
                3 => Project(i => i.IsHidden),
                _ => Project(i => !i.IsHidden),
            };
        }
    }

    private IEnumerable<NotificationGroup> Project(Func<NotificationItem, bool> predicate)
    {
        // Each read yields new group objects with new item collections, keeps the unfiltered
        // NewCount, and drops groups the predicate leaves empty.
        return _allGroups
            .Select(g => new NotificationGroup(
                g.DateLabel,
                g.NewCount,
                new ObservableCollection<NotificationItem>(g.Items.Where(predicate))))
            .Where(g => g.Items.Count > 0);
    }
}
