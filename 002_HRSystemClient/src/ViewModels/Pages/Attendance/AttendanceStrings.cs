/*
 * Maps each Attendance screen label to a resource key and resolves it on every property read
 * through one shared helper. Nothing is cached, so a resource dictionary swapped at runtime shows
 * up on the next access. Most members return one looked-up string, while the three pagination
 * empty-state members join two lookups around a literal zero. Callers need a live WPF Application,
 * but a key that is absent from its resources still yields readable text.
 */
namespace HRSystem.Client.ViewModels.Pages.Attendance;

/// <summary>
/// Single source of truth for every user-visible string inside the
/// Attendance module. Values are read at access time from WPF's key-
/// based <c>Application.Current.Resources</c> lookup; a missing key
/// falls back to the key itself.
/// </summary>
public static class AttendanceStrings
{
    /// <summary>
    /// The as-cast turns a resource stored under the key as a non-string object into null, so that
    /// case also falls back to the key text. Application.Current is dereferenced directly, so
    /// reading any member with no running WPF Application throws NullReferenceException.
    /// </summary>
    private static string Res(string key) =>
        System.Windows.Application.Current.Resources[key] as string ?? key;

    // ═══ Filter combo placeholders ═══
    public static string AllDepartments     => Res("Att_AllDepartments");
    public static string LogsStatusPlaceholder => Res("Att_StatusPlaceholder");
    public static string EmploymentTypePlaceholder => Res("Att_EmploymentType");

    // ═══ Status / type filter values ═══
    public static string AllExceptionTypes  => Res("Att_AllExceptionTypes");
    public static string TypeMissingOutPunch=> Res("Att_TypeMissingOutPunch");
    public static string TypeMissingInPunch => Res("Att_TypeMissingInPunch");
    public static string TypeOverlappingLogs=> Res("Att_TypeOverlappingLogs");
    public static string TypeDuplicateEntry => Res("Att_TypeDuplicateEntry");
    public static string StatusPresent      => Res("Att_StatusPresent");
    public static string StatusLate         => Res("Att_StatusLate");
    public static string StatusAbsent       => Res("Att_StatusAbsent");
    public static string StatusOnLeave      => Res("Att_StatusOnLeave");

    // ═══ Log type labels ═══
    public static string ClockIn            => Res("Att_ClockIn");
    public static string ClockOut           => Res("Att_ClockOut");

    // ═══ Pagination empty-state ═══
    public static string LogsPaginationEmpty =>
        Res("Att_Showing") + " 0 " + Res("Att_Results");

    /// <summary>
    /// This works like the logs variant above. With Att_Showing = "Showing" and Att_ExceptionsNoun
    /// = "exceptions" the result is "Showing 0 exceptions", and missing keys give "Att_Showing 0
    /// Att_ExceptionsNoun". Spacing comes from the literal, so resource values should not carry
    /// their own outer spaces.
    /// </summary>
    public static string ExceptionsPaginationEmpty =>
        Res("Att_Showing") + " 0 " + Res("Att_ExceptionsNoun");

    public static string TimesheetsPaginationEmpty =>
        Res("Att_Showing") + " 0 " + Res("Att_Employees");

    // ═══ Stat card labels ═══
    public static string TotalEmployees    => Res("Att_TotalEmployees");
    public static string PresentToday      => Res("Att_PresentToday");
    /// <summary>
    /// Late and OnLeave read Att_LateStat and Att_OnLeaveStat rather than the Att_StatusLate and
    /// Att_StatusOnLeave keys used by the filter values, so stat cards and filter combos can be
    /// worded independently.
    /// </summary>
    public static string Late              => Res("Att_LateStat");
    public static string OnLeave           => Res("Att_OnLeaveStat");
    /// <summary>
    /// Members ending in Fmt return the template text unchanged, and any placeholder substitution
    /// is left to the caller. A missing key returns the bare key, which holds no placeholders to
    /// fill.
    /// </summary>
    public static string ExceptionsSubtitleFmt => Res("Att_ExceptionsSubtitleFmt");
    public static string TotalExceptions   => Res("Att_TotalExceptions");
    /// <summary>
    /// MissingOutPunch uses its own key, separate from the Att_TypeMissingOutPunch filter value, so
    /// the card label and the filter entry are edited separately.
    /// </summary>
    public static string MissingOutPunch   => Res("Att_MissingOutPunch");
    public static string Conflicts         => Res("Att_Conflicts");
    public static string AvgResolutionTime => Res("Att_AvgResolutionTime");
    public static string FromYesterday     => Res("Att_FromYesterday");
    public static string OfTotal           => Res("Att_OfTotal");
    public static string OverlapsDuplicates=> Res("Att_OverlapsDuplicates");
    public static string ResolutionPerformance => Res("Att_ResolutionPerformance");
    public static string TotalWorkHours    => Res("Att_TotalWorkHours");
    public static string TotalOvertime     => Res("Att_TotalOvertime");
    public static string TotalAbsences     => Res("Att_TotalAbsences");
    public static string PendingApprovals  => Res("Att_PendingApprovals");
    public static string DaysUnit          => Res("Att_DaysUnit");

    // ═══ Timesheet-generation modal ═══
    public static string GenerateTimesheets        => Res("Att_GenerateTimesheets");
    public static string GenerateTimesheetsConfirmTitle => Res("Att_GenerateTimesheetsConfirmTitle");
    public static string GenerateTimesheetsConfirmFmt  => Res("Att_GenerateTimesheetsConfirmFmt");
    public static string GenerateTimesheetsSuccessFmt  => Res("Att_GenerateTimesheetsSuccessFmt");

    // ═══ Timesheet approve / reject modal ═══
    public static string TimesheetDetailTitle      => Res("Att_TimesheetDetailTitle");
    public static string TimesheetDetailBodyFmt    => Res("Att_TimesheetDetailBodyFmt");
    public static string TimesheetSubmit           => Res("Att_TimesheetSubmit");
    public static string TimesheetApprove          => Res("Att_TimesheetApprove");
    public static string TimesheetReject           => Res("Att_TimesheetReject");
    public static string TimesheetRejectTitle      => Res("Att_TimesheetRejectTitle");
    public static string TimesheetRejectPrompt     => Res("Att_TimesheetRejectPrompt");
    public static string TimesheetRejectReasonPlaceholder => Res("Att_TimesheetRejectReasonPlaceholder");
    /// <summary>
    /// Only the message text comes from here, and this class does not check whether a reject reason
    /// was actually entered.
    /// </summary>
    public static string TimesheetRejectReasonRequired    => Res("Att_TimesheetRejectReasonRequired");

    // ═══ Timesheet card punch labels ═══
    public static string InLabel  => Res("Att_InLabel");
    public static string OutLabel => Res("Att_OutLabel");
    public static string NoEntry  => Res("Att_NoEntry");

    // ═══ Generic error / status broadcast strings ═══
    public static string LogALabel         => Res("Att_LogALabel");
    public static string LogBLabel         => Res("Att_LogBLabel");
    public static string Log1Label         => Res("Att_Log1Label");
    public static string Log2Label         => Res("Att_Log2Label");
    public static string InitializeFailed  => Res("Att_InitializeFailed");
    public static string LogsLoadFailed    => Res("Att_LogsLoadFailed");
    public static string EmployeeNotFoundTitle => Res("Att_EmployeeNotFound");
    public static string RequestFailed     => Res("Att_RequestFailed");

    // ═══ Logs-tab CRUD ═══
    public static string DeleteLogTitle      => Res("Att_DeleteLogTitle");
    public static string DeleteLogConfirmFmt => Res("Att_DeleteLogConfirmFmt");
    public static string DeleteLogSuccess    => Res("Att_DeleteLogSuccess");
    public static string DeleteLogFailed     => Res("Att_DeleteLogFailed");

    // ═══ Window titles ═══
    public static string AttendanceTitle => Res("Nav_Attendance");
    /// <summary>
    /// AttendanceTitle above reads Nav_Attendance, a key outside the Att_ prefix. Editing that
    /// resource entry therefore changes this window title too, while the other two titles stay on
    /// Att_ keys.
    /// </summary>
    public static string ExceptionsTitle  => Res("Att_Exceptions");
    public static string TimesheetsTitle  => Res("Att_Timesheets");
}
