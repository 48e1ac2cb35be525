/*
 * Declares immutable display records for timesheet stat cards and for per-employee timesheet rows.
 */
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages;

public record TimesheetStatCard(string Title, string Value, string IconPath, string IconBg, string IconColor);
/// <summary>
/// The Can flags are plain values that the record does not derive from TimesheetStatus, so whoever
/// builds a row sets them.
/// </summary>
public record TimesheetEntry(
    Guid Id, string Name, string Role, string Initials,
    string TotalHours, string Late, string Overtime, string OvertimeColor,
    decimal Present, decimal Absent, string Status,
    TimesheetStatus TimesheetStatus,
    bool CanSubmit, bool CanApprove, bool CanReject);
