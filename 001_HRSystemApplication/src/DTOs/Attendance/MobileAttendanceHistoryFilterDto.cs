/*
 * Immutable records that carry a mobile attendance history query and the detail for one day, which
 * is built from timeline events, a summary, location and shift data.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Attendance;

/// <summary>
/// Every criterion is optional, so a filter built with no arguments asks for page 1 with 20 items.
/// </summary>
public record MobileAttendanceHistoryFilterDto(
    DateOnly? From = null,
    DateOnly? To = null,
    int? Year = null,
    int? Month = null,
    AttendanceStatus? Status = null,
    int Page = 1,
    int PageSize = 20);

/// <summary>
/// Status and the shift fields are nullable, so a day can be described with no status value or
/// assigned shift.
/// </summary>
public record MobileDayDetailsDto(
    DateOnly Date,
    string DateDisplay,
    string DayKind,
    string StatusName,
    AttendanceStatus? Status,
    IReadOnlyList<MobileAttendanceTimelineEventDto> Events,
    MobileDaySummaryDto Summary,
    string? LocationName,
    string? LocationAddress,
    bool LocationVerified,
    string? Notes,
    string? DeviceInfo,
    TimeSpan? ShiftStartTime,
    TimeSpan? ShiftEndTime,
    string? ShiftName);

/// <summary>
/// IsScheduled is false unless it is set.
/// </summary>
public record MobileAttendanceTimelineEventDto(
    MobileAttendanceTimelineEventType EventType,
    string EventTypeName,
    TimeSpan Time,
    string TimeDisplay,
    string? LocationName,
    bool LocationVerified,
    string PunctualityStatus,
    bool IsScheduled = false);
