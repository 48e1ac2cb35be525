/*
 * Holds one already-formatted attendance log row with boolean flags; its status label is localized
 * again every time it is read.
 */
namespace HRSystem.Client.ViewModels.Pages.Attendance;

public record EmployeeAttendanceLogEntry(
    string Date,
    string DayName,
    string Status,
    string ClockIn,
    string ClockOut,
    string WorkHours,
    string Remarks,
    bool IsAbsent,
    bool IsLate,
    bool IsWeekend,
    bool IsZeroHours)
{
    public string StatusDisplay => AttendanceUiFormatter.LocalizeStatus(Status);
}
