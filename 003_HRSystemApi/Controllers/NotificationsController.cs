/*
 * Exposes the caller's notification endpoints over HTTP. Each inbox action reads the caller's
 * identity from CurrentUserId and hands it to INotificationService, so a client never names the
 * user whose inbox is affected. Apart from the unread count, each action passes the service result
 * straight to FromResult. Only Create has a permission check beyond sign-in.
 */
using HRSystem.Api.Filters;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Notification;
using HRSystem.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace HRSystem.Api.Controllers;

/// <summary>
/// The signed-in user's notification inbox (their own and everyone's notifications): list, the
/// grouped mobile inbox, unread count, read, hide, delete; sending one is for administrators.
/// </summary>
[Route("api/notifications")]
[Authorize]
public class NotificationsController : ApiControllerBase
{
    /// <summary>
    /// Injected notification service; the controller keeps no other state between requests.
    /// </summary>
    private readonly INotificationService _notifications;

    public NotificationsController(INotificationService notifications) => _notifications = notifications;

    /// <summary>
    /// The filter binds from the query string, so paging and criteria arrive as URL parameters on a
    /// GET.
    /// </summary>
    [HttpGet]
    public async Task<ActionResult<PagedResult<NotificationDto>>> GetMine([FromQuery] NotificationFilterDto filter) =>
        FromResult(await _notifications.GetForUserAsync(CurrentUserId, filter));

    [HttpGet("grouped")]
    public async Task<ActionResult<MobileNotificationInboxDto>> GetGrouped([FromQuery] NotificationFilterDto filter) =>
        FromResult(await _notifications.GetGroupedForUserAsync(CurrentUserId, filter));

    [HttpGet("unread-count")]
    public async Task<ActionResult<UnreadCountDto>> GetUnreadCount()
    {
        // Unlike the other actions, this one unwraps the result itself so the bare count can be
        // wrapped in UnreadCountDto, giving an object rather than a lone number.
        var result = await _notifications.GetUnreadCountAsync(CurrentUserId);
        // On failure, the message, the error list and the code are handed to Failure unchanged.
        return result.IsSuccess ? Ok(new UnreadCountDto(result.Data)) : Failure(result.Error, result.Errors, result.ErrorCode);
    }

    /// <summary>
    /// With the guid constraint, an id segment that is not a guid does not match this route at all.
    /// </summary>
    [HttpPost("{id:guid}/read")]
    public async Task<ActionResult<bool>> MarkAsRead(Guid id) => FromResult(await _notifications.MarkAsReadAsync(id, CurrentUserId));

    [HttpPost("mark-all-read")]
    public async Task<ActionResult<bool>> MarkAllAsRead() => FromResult(await _notifications.MarkAllAsReadAsync(CurrentUserId));

    /// <summary>
    /// Hide and Unhide share SetHiddenAsync and differ only in the flag: true hides and false
    /// restores.
    /// </summary>
    [HttpPost("{id:guid}/hide")]
    public async Task<ActionResult<bool>> Hide(Guid id) => FromResult(await _notifications.SetHiddenAsync(id, CurrentUserId, true));

    [HttpPost("{id:guid}/unhide")]
    public async Task<ActionResult<bool>> Unhide(Guid id) => FromResult(await _notifications.SetHiddenAsync(id, CurrentUserId, false));

    [HttpDelete("{id:guid}")]
    public async Task<ActionResult<bool>> Delete(Guid id) => FromResult(await _notifications.DeleteForUserAsync(id, CurrentUserId));

    /// <summary>
    /// Creating a notification is not tied to the caller: the dto is passed on without the user id,
    /// and the Notifications/Create permission must pass first.
    /// </summary>
    [HttpPost]
    [RequirePermission("Notifications", "Create")]
    public async Task<ActionResult<NotificationDto>> Create(CreateNotificationDto dto) => FromResult(await _notifications.CreateAsync(dto));
}

/// <summary>
/// Response shape of the unread-count endpoint; under the default camel-case JSON it serializes as
/// {"count": 3}.
/// </summary>
public record UnreadCountDto(int Count);
