/*
 * Records describing calendar days and the leave entries shown on each.
 */
namespace HRSystem.Client.Models;

public record LeaveCalendarEntry(string EmployeeName, string LeaveType);

/// <summary>
/// DayNumber is nullable, so a cell may carry no day number.
/// </summary>
public record CalendarDay(int? DayNumber, bool IsToday, IReadOnlyList<LeaveCalendarEntry> Entries);
