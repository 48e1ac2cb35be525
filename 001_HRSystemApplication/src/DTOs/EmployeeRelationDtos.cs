using HRSystem.Domain.Entities;
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs;

/// <summary>
/// Carries the editable fields of the event named by Id; when omitted, ParticipantEmployeeIds is
/// null, email notification is on and push notification is off.
/// </summary>
public record UpdateEventDto(
    Guid Id,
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
    bool IsActive,
    Guid? DepartmentId,
    List<Guid>? ParticipantEmployeeIds = null,
    bool EmailNotification = true,
    bool PushNotification = false);

/// <summary>
/// Query criteria for events, each nullable one optional; without overrides it asks for page 1 of
/// 20 items sorted by StartDate ascending.
/// </summary>
public record EventFilterDto(
    string? SearchTerm,
    EventType? Type,
    Guid? DepartmentId,
    DateTime? StartDateFrom,
    DateTime? StartDateTo,
    bool? IsActive,
    int Page = 1,
    int PageSize = 20,
    string? SortBy = "StartDate",
    bool SortDescending = false
);
