/*
 * Drives the notification endpoints over HTTP as a tenant admin and checks per-user read state,
 * hiding and marking all read. Each test creates its own tenant, and creating a calendar event is
 * what puts a notification in the inbox. The first test also hires a colleague with their own
 * signed-in client, to show that reading a notification sent to everyone changes nothing for
 * anyone else.
 */
using System.Net;
using System.Net.Http.Json;
using HRSystem.Api.Controllers;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Notification;
using HRSystem.Domain.Enums;
using HRSystem.Tests.Support;

namespace HRSystem.Tests;

/// <summary>
/// The signed-in user's inbox: a notification raised by an event is listed unread, read (for that
/// user alone), counted, hidden and shown again, and all are marked read; unknown ids are not found.
/// </summary>
public class NotificationsTests : IClassFixture<ApiFactory>
{
    private const string AdminEmail = "admin@inbox.test";
    private const string AdminPassword = "Admin#12345";

    private readonly ApiFactory _api;

    public NotificationsTests(ApiFactory api) => _api = api;

    [Fact]
    public async Task Notification_is_read_and_marked_read()
    {
        var domain = await _api.CreateTenantAsync("Inbox", AdminEmail, AdminPassword);
        var client = await _api.TenantClientAsync(domain, AdminEmail, AdminPassword);
        // The returned client is signed in as the new employee, kept to read the same inbox from
        // another account.
        var colleague = (await TenantPeople.HireAsync(_api, client, domain, "Nia")).Client;
        await CreateEventAsync(client, "Kick-off");

        var unread = await client.GetFromJsonAsync<PagedResult<NotificationDto>>("api/notifications?page=1&pageSize=50&isRead=false");
        // Picked by title from the unread list, so other unread items in the tenant don't disturb
        // the test.
        var notification = Assert.Single(unread!.Items, n => n.Title == "Event Created");
        // Taken while the notification is still unread, so after reading it the count must drop by
        // exactly one.
        var before = (await client.GetFromJsonAsync<UnreadCountDto>("api/notifications/unread-count"))!.Count;

        (await client.PostAsync($"api/notifications/{notification.Id}/read", null)).EnsureSuccessStatusCode();

        var read = await client.GetFromJsonAsync<PagedResult<NotificationDto>>("api/notifications?page=1&pageSize=50&isRead=true");
        Assert.NotNull(Assert.Single(read!.Items, n => n.Id == notification.Id).ReadAt);
        Assert.Equal(before - 1, (await client.GetFromJsonAsync<UnreadCountDto>("api/notifications/unread-count"))!.Count);

        // Sent to everyone, it stays unread for a colleague after the admin reads it, and after the admin marks all read.
        (await client.PostAsync("api/notifications/mark-all-read", null)).EnsureSuccessStatusCode();
        // The colleague's unread list must still hold it, showing neither the single read nor
        // mark-all-read touched the shared flag.
        var theirs = await colleague.GetFromJsonAsync<PagedResult<NotificationDto>>("api/notifications?page=1&pageSize=50&isRead=false");
        Assert.False(Assert.Single(theirs!.Items, n => n.Id == notification.Id).IsRead);
    }

    [Fact]
    public async Task Hidden_notifications_leave_the_visible_list_and_all_can_be_marked_read()
    {
        var client = await ClientAsync("InboxRules");
        await CreateEventAsync(client, "One");
        await CreateEventAsync(client, "Two");
        var all = await client.GetFromJsonAsync<PagedResult<NotificationDto>>("api/notifications");
        // Items[0] is the newest; which one is hidden doesn't matter, only that it leaves and
        // returns.
        var hidden = all!.Items[0];

        (await client.PostAsync($"api/notifications/{hidden.Id}/hide", null)).EnsureSuccessStatusCode();
        var visible = await client.GetFromJsonAsync<PagedResult<NotificationDto>>("api/notifications?isHidden=false");
        Assert.DoesNotContain(visible!.Items, n => n.Id == hidden.Id);
        (await client.PostAsync($"api/notifications/{hidden.Id}/unhide", null)).EnsureSuccessStatusCode();
        visible = await client.GetFromJsonAsync<PagedResult<NotificationDto>>("api/notifications?isHidden=false");
        Assert.Contains(visible!.Items, n => n.Id == hidden.Id);

        (await client.PostAsync("api/notifications/mark-all-read", null)).EnsureSuccessStatusCode();
        // Zero shows both sent-to-everyone and own notifications now count as read for this user.
        Assert.Equal(0, (await client.GetFromJsonAsync<UnreadCountDto>("api/notifications/unread-count"))!.Count);

        // A random id matches no notification, so reading it answers 404 with the error body's
        // message.
        var unknown = await client.PostAsync($"api/notifications/{Guid.NewGuid()}/read", null);
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        Assert.Equal("Notification not found", (await unknown.Content.ReadFromJsonAsync<ErrorResponse>())!.Message);
    }

    private async Task<HttpClient> ClientAsync(string tenant) =>
        await _api.TenantClientAsync(await _api.CreateTenantAsync(tenant, AdminEmail, AdminPassword), AdminEmail, AdminPassword);

    private static async Task CreateEventAsync(HttpClient client, string title)
    {
        // A fixed start with a one-hour end keeps the event body the same on every run.
        var start = new DateTime(2031, 2, 2, 9, 0, 0, DateTimeKind.Utc);
        (await client.PostAsJsonAsync("api/Events", new CreateEventDto(title, null, start, start.AddHours(1), null,
            EventType.Meeting, false, false, null, null, null))).EnsureSuccessStatusCode();
    }
}
