/*
 * Picks the dialog template for the attendance page's dialog host by reading the open-dialog flags
 * on the attendance view model's Dialogs object. Flags are tested in a fixed order, so the first
 * open one wins. Any unassigned template or unrecognised item falls back to an empty template.
 */
using System.Windows;
using System.Windows.Controls;
using HRSystem.Client.ViewModels.Pages.Attendance;

namespace HRSystem.Client.Converters;

public class AttendanceDialogTemplateSelector : DataTemplateSelector
{
    public DataTemplate? LogAttendanceTemplate { get; set; }
    public DataTemplate? AddMissingTimeTemplate { get; set; }
    public DataTemplate? ConfirmPayrollTemplate { get; set; }
    public DataTemplate? RejectTimesheetTemplate { get; set; }
    public DataTemplate? ConfirmGenerateTimesheetsTemplate { get; set; }
    public DataTemplate? TimesheetDetailsTemplate { get; set; }
    public DataTemplate EmptyTemplate { get; set; } = new DataTemplate();

    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        // Anything other than an AttendanceViewModel, null included, yields the empty template.
        if (item is not ViewModels.Pages.AttendanceViewModel attendanceVm)
            return EmptyTemplate;

        var dialogs = attendanceVm.Dialogs;

        // The order of checks sets priority: if the log-attendance and timesheet-details flags
        // were both true, the log-attendance template is returned.
        if (dialogs.IsLogAttendanceOpen)
            return LogAttendanceTemplate ?? EmptyTemplate;

        if (dialogs.IsAddMissingTimeOpen)
            return AddMissingTimeTemplate ?? EmptyTemplate;

        if (dialogs.IsConfirmPayrollOpen)
            return ConfirmPayrollTemplate ?? EmptyTemplate;

        if (dialogs.IsRejectTimesheetOpen)
            return RejectTimesheetTemplate ?? EmptyTemplate;

        if (dialogs.IsConfirmGenerateTimesheetsOpen)
            return ConfirmGenerateTimesheetsTemplate ?? EmptyTemplate;

        if (dialogs.IsTimesheetDetailsOpen)
            return TimesheetDetailsTemplate ?? EmptyTemplate;

        return EmptyTemplate;
    }
}
