/*
 * Describes one calendar day with a today flag and its leave entries.
 */
namespace HRSystem.Application.DTOs.Leaves;

public record LeaveCalendarDayDto(
    int? DayNumber,
    bool IsToday,
    IReadOnlyList<LeaveCalendarEntryDto> Entries
);
