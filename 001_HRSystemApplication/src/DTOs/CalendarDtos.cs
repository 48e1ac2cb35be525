/*
 * Defines immutable record types for calendar events: a summary shape for event lists, carrying
 * display fields and a participant count, and an input shape for creating an event.
 */
namespace HRSystem.Application.DTOs;

using HRSystem.Domain.Enums;

// Event DTOs
public record EventListDto(
    Guid Id,
    string Title,
    DateTime StartDate,
    DateTime EndDate,
    EventType Type,
    string TypeName,
    bool IsAllDay,
    string? Color,
    Guid? DepartmentId,
    string? DepartmentName,
    int ParticipantCount
);

/// <summary>
/// The last three parameters are optional, so callers may omit them, which leaves no participant
/// list, email notification on and push notification off.
/// </summary>
public record CreateEventDto(
    string Title,
    string? Description,
    DateTime StartDate,
    DateTime EndDate,
    string? Location,
    EventType Type,
    bool IsAllDay,
    bool IsRecurring,
    string? RecurrencePattern,
    string? Color,
    Guid? DepartmentId,
    List<Guid>? ParticipantEmployeeIds = null,
    bool EmailNotification = true,
    bool PushNotification = false
);
