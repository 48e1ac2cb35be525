/*
 * Immutable records that carry a calendar event's details, its optional department and creator,
 * and a read-only list of participants, each naming an employee.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs;

/// <summary>
/// Holds both the EventType enum value and a separate TypeName string.
/// </summary>
public record EventDto(
    Guid Id,
    string Title,
    string? Description,
    DateTime StartDate,
    DateTime EndDate,
    string? Location,
    EventType Type,
    string TypeName,
    bool IsAllDay,
    bool IsRecurring,
    string? RecurrencePattern,
    string? Color,
    bool EmailNotification,
    bool PushNotification,
    bool IsActive,
    Guid? DepartmentId,
    string? DepartmentName,
    IReadOnlyList<EventParticipantDto> Participants,
    Guid? CreatedByUserId,
    DateTime CreatedAt,
    DateTime? UpdatedAt
);

/// <summary>
/// Only EmployeeName is required here; code and department may be null.
/// </summary>
public record EventParticipantDto(
    Guid EmployeeId,
    string EmployeeName,
    string? EmployeeCode,
    string? DepartmentName
);
