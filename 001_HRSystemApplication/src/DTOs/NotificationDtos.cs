/*
 * Records carry notification settings outward with identity and timestamps, and inward as an
 * update without them; both nest per-event triggers choosing email, SMS and in-app delivery.
 */
using System.ComponentModel.DataAnnotations;
using HRSystem.Domain.Entities;

namespace HRSystem.Application.DTOs;

/// <summary>
/// Only this shape carries Id, CreatedAt and a nullable UpdatedAt.
/// </summary>
public record NotificationSettingsDto(
    Guid Id,
    bool EmailEnabled,
    bool SmsEnabled,
    string? SmsApiKey,
    string? SmsRegion,
    bool InAppEnabled,
    string ReminderFrequency,
    string? QuietHoursFrom,
    string? QuietHoursTo,
    List<NotificationEventTriggerDto> EventTriggers,
    DateTime CreatedAt,
    DateTime? UpdatedAt);

public record UpdateNotificationSettingsDto(
    bool EmailEnabled,
    bool SmsEnabled,
    string? SmsApiKey,
    string? SmsRegion,
    bool InAppEnabled,
    string ReminderFrequency,
    string? QuietHoursFrom,
    string? QuietHoursTo,
    List<NotificationEventTriggerDto> EventTriggers);

/// <summary>
/// Trigger Id is nullable, so one may be sent without it.
/// </summary>
public record NotificationEventTriggerDto(
    Guid? Id,
    string EventName,
    string? Description,
    bool Email,
    bool Sms,
    bool InApp);
