/*
 * Client for the api/notifications endpoints: a paged listing with optional read and hidden
 * filters, an unread count, and per-item or bulk state changes. Reads return what the injected API
 * client yields, with the count falling back to 0. Each state change posts with no body and turns
 * any exception into false, so callers receive a success flag instead of an error.
 */
using System.Net.Http;
using System.Text.Json;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Notification;

namespace HRSystem.Client.Services;

public class NotificationInboxService : INotificationInboxService
{
    /// <summary>
    /// Local shape for the unread-count JSON, which carries the number in a Count property.
    /// </summary>
    private sealed class UnreadCountResponse
    {
        public int Count { get; set; }
    }
    private IApiClient apiClient;
    public NotificationInboxService(IApiClient apiClient)
    {
        this.apiClient = apiClient;
    }

    public async Task<PagedResult<NotificationDto>?> GetNotificationsAsync(int page = 1, int pageSize = 50, bool? isRead = null, bool? isHidden = null)
    {
        string query = $"page={page}&pageSize={pageSize}";
        if (isRead.HasValue)
            query += $"&isRead={isRead.Value.ToString().ToLowerInvariant()}";
        if (isHidden.HasValue)
            query += $"&isHidden={isHidden.Value.ToString().ToLowerInvariant()}";

        return await apiClient.GetAsync<PagedResult<NotificationDto>>($"api/notifications?{query}");
    }

    public async Task<int> GetUnreadCountAsync()
    {
        var response = await apiClient.GetAsync<UnreadCountResponse>($"api/notifications/unread-count");
        // A null response counts as zero unread.
        return response?.Count ?? 0;
    }

    public async Task<bool> MarkAsReadAsync(Guid notificationId)
    {
        try
        {
            // Success means only that PostSuccessAsync did not throw; an exception of any type,
            // cancellation included, yields false.
            await apiClient.PostSuccessAsync($"api/notifications/{notificationId}/read", null);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public async Task<bool> MarkAllAsReadAsync()
    {
        try
        {
            // Same pattern: the bare catch reports every failure only as false, with no detail
            // passed on.
            await apiClient.PostSuccessAsync($"api/notifications/mark-all-read", null);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public async Task<bool> HideAsync(Guid notificationId)
    {
        try
        {
            await apiClient.PostSuccessAsync($"api/notifications/{notificationId}/hide", null);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public async Task<bool> UnhideAsync(Guid notificationId)
    {
        try
        {
            await apiClient.PostSuccessAsync($"api/notifications/{notificationId}/unhide", null);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
