/*
 * Records that carry notification data: NotificationDto describes a notification with its read
 * state, hidden flag and optional link to a related entity, while CreateNotificationDto holds the
 * fields for a new one, with a nullable UserId and optional fields defaulting to null.
 */
using System;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Notification
{
    // ========================================
    // BASE DTOs
    // ========================================
    
    public record NotificationDto(
        Guid Id,
        string Title,
        string Message,
        NotificationType Type,
        string? ActionUrl,
        bool IsRead,
        DateTime? ReadAt,
        DateTime CreatedAt,
        string? RelatedEntityType,
        Guid? RelatedEntityId,
        bool IsHidden = false
    );

    // ========================================
    // REQUEST DTOs
    // ========================================

    public record CreateNotificationDto(
        Guid? UserId,
        string Title,
        string Message,
        NotificationType Type,
        string? ActionUrl = null,
        string? RelatedEntityType = null,
        Guid? RelatedEntityId = null
    );

    /// <summary>
    /// Paging defaults to page 1 with 20 items, and every filter field is nullable and defaults to
    /// null, so a caller can set only the ones it needs.
    /// </summary>
    public record NotificationFilterDto(
        int Page = 1,
        int PageSize = 20,
        bool? IsRead = null,
        NotificationType? Type = null,
        string? Search = null,
        bool? IsHidden = null
    );
}
