using HRSystem.Domain.Enums;

namespace HRSystem.Application.DTOs.Attendance;

/// <summary>
/// DTOs pour l'écran Calendrier de présence mobile.
/// Le mobile affiche le mois courant avec des dots colorés par statut, isHoliday et isToday
/// pour sauter la logique d'agrégation côté client.
/// </summary>
public record MobileAttendanceCalendarDto(
    int Year,
    int Month,
    IReadOnlyList<MobileAttendanceCalendarDayDto> Days,
    MobileAttendanceCalendarSummaryDto Summary);

/// <summary>
/// One calendar cell; Status, StatusName and DotColor may be null, so a day can have no status and
/// no coloured marker.
/// </summary>
public record MobileAttendanceCalendarDayDto(
    DateOnly Date,
    int Day,
    AttendanceStatus? Status,
    string? StatusName,
    bool IsHoliday,
    bool IsToday,
    string? DotColor);

/// <summary>
/// Present, absent, leave and pending counts are decimal so they can hold part days; late and
/// holiday counts are whole days.
/// </summary>
public record MobileAttendanceCalendarSummaryDto(
    decimal PresentDays,
    int LateDays,
    decimal AbsentDays,
    int HolidayDays,
    decimal LeaveDays = 0m,
    decimal PendingDays = 0m);
