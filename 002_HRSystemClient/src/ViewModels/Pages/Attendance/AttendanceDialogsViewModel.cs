/*
 * Backs the attendance page's modal dialogs: logging a clock-in or clock-out, adding missing time
 * (from an exception or blank), confirming send to payroll, rejecting a timesheet, generating
 * timesheets and showing timesheet details. Each dialog is a group of observable properties plus
 * an Is...Open flag the view binds to. The Open methods reset the fields before raising that flag,
 * and the confirm commands call the attendance or timesheet service and, on success, close the
 * dialog and await a host-supplied refresh callback. The host passes the employee list and the
 * logs-tab check to the constructor, and may wire refresh callbacks and a period resolver
 * afterwards. Until then the callbacks do nothing and the payroll period falls back to the current
 * month to date. Employee text boxes act as typeahead: each edit starts a debounced search, a
 * picked suggestion records its Id, and on save the Id or the typed text is resolved to an
 * employee.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Enums;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Navigation;

namespace HRSystem.Client.ViewModels.Pages.Attendance;

public partial class AttendanceDialogsViewModel : ObservableObject
{
    private readonly IAttendanceService _attendanceService;
    private readonly ITimesheetService _timesheetService;
    private readonly IEmployeeService _employeeService;
    private readonly IErrorDialogService _errorDialogs;
    private readonly INotificationService _notifications;
    /// <summary>
    /// Returns the host page's already-loaded employees. Both suggestion search and id resolution
    /// check this list first, and both tolerate it returning null.
    /// </summary>
    private readonly Func<List<EmployeeSelectDto>> _getEmployees;
    /// <summary>
    /// Checked after a successful log save to choose between reloading the logs list and reloading
    /// the dashboard's recent entries.
    /// </summary>
    private readonly Func<bool> _isLogsTab;

    /// <summary>
    /// Defaults that do nothing, so the save commands can always await them even if
    /// SetRefreshCallbacks is never called.
    /// </summary>
    private Func<Task> _refreshDashboardRecent = () => Task.CompletedTask;
    private Func<Task> _refreshLogs = () => Task.CompletedTask;
    private Func<Task> _refreshExceptions = () => Task.CompletedTask;
    private Func<Task> _refreshTimesheets = () => Task.CompletedTask;
    /// <summary>
    /// Stays null until SetTimesheetPeriodResolver is called; ResolveSelectedTimesheetPeriod then
    /// falls back to month to date.
    /// </summary>
    private Func<(DateOnly Start, DateOnly End)>? _getSelectedTimesheetPeriod;

    // Log Attendance
    [ObservableProperty]
    private bool _isLogAttendanceOpen;

    [ObservableProperty]
    private string _logEmpId = string.Empty;

    [ObservableProperty]
    private bool _isLogSaving;

    [ObservableProperty]
    private bool _isLogEmployeeSuggestionsVisible;
    public ObservableCollection<LogEmployeeSuggestion> LogEmployeeSuggestions { get; } = new();
    /// <summary>
    /// Id of the employee picked from the suggestion list. OnLogEmpIdChanged clears it on every
    /// user edit, so a pick never stays attached to text it no longer matches.
    /// </summary>
    private Guid? _selectedLogEmployeeId;
    /// <summary>
    /// Raised while code itself writes LogEmpId, so OnLogEmpIdChanged neither starts a search nor
    /// drops the selected id.
    /// </summary>
    private bool _suppressLogEmpSearch;
    /// <summary>
    /// Replaced by each new search after cancelling the previous one, so only the newest text can
    /// fill the suggestion list.
    /// </summary>
    private CancellationTokenSource? _logEmpSearchCts;
    [ObservableProperty]
    private System.DateTime? _logDateValue = System.DateTime.Today;

    /// <summary>
    /// Tracks the chosen action independently of language, because the display strings in
    /// LogActionTypes change when the UI is relocalized.
    /// </summary>
    private bool _logActionIsClockIn = true;

    [ObservableProperty]
    private string _logSelectedAction = AttendanceStrings.ClockIn;

    public ObservableCollection<string> LogActionTypes { get; } = new()
    {
        AttendanceStrings.ClockIn,
        AttendanceStrings.ClockOut
    };

    /// <summary>
    /// Uses the same "hh:mm AM/PM" form as the entries of LogTimeSlots. It is read back with
    /// DateTime.TryParse when saving.
    /// </summary>
    [ObservableProperty]
    private string _logTime = "09:00 AM";

    public ObservableCollection<string> LogTimeSlots { get; } = BuildLogTimeSlots();

    [ObservableProperty]
    private string _logRemarks = string.Empty;

    /// <summary>
    /// Rebuilds the action choices in the current language and reselects the same action from
    /// _logActionIsClockIn, because the previously selected string may belong to the old language.
    /// </summary>
    public void RefreshLocalized()
    {
        LogActionTypes.Clear();
        LogActionTypes.Add(AttendanceStrings.ClockIn);
        LogActionTypes.Add(AttendanceStrings.ClockOut);
        LogSelectedAction = _logActionIsClockIn ? AttendanceStrings.ClockIn : AttendanceStrings.ClockOut;
    }

    partial void OnLogSelectedActionChanged(string value)
    {
        // Also accepts the list's first entry, which is the clock-in text from the last rebuild.
        // An old-language selection therefore still counts as clock-in until RefreshLocalized
        // runs.
        _logActionIsClockIn = value == AttendanceStrings.ClockIn
            || (LogActionTypes.Count > 0 && value == LogActionTypes[0]);
    }

    // Add Missing Time
    [ObservableProperty]
    private bool _isAddMissingTimeOpen;

    [ObservableProperty]
    private bool _isMissingSaving;

    /// <summary>
    /// True when the dialog was opened blank. Only then is the employee field editable and
    /// searched, and the employee is resolved from the typed text.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsMissingEmployeeReadOnly))]
    private bool _isMissingStandalone;

    [ObservableProperty]
    private bool _isMissingEmployeeSuggestionsVisible;

    public ObservableCollection<LogEmployeeSuggestion> MissingEmployeeSuggestions { get; } = new();

    private Guid? _selectedMissingEmployeeId;
    private bool _suppressMissingEmpSearch;
    private CancellationTokenSource? _missingEmpSearchCts;

    [ObservableProperty]
    private string _missingEmployee = string.Empty;

    /// <summary>
    /// Display text for the date. Saving reads MissingDateValue instead.
    /// </summary>
    [ObservableProperty]
    private string _missingDate = string.Empty;

    [ObservableProperty]
    private DateTime? _missingDateValue;

    [ObservableProperty]
    private string _missingClockIn = string.Empty;

    [ObservableProperty]
    private string _missingClockOut = string.Empty;

    [ObservableProperty]
    private string _missingReason = string.Empty;

    /// <summary>
    /// The exception the dialog was opened from, or null in standalone mode. Its employee and date
    /// feed the new log, and it is marked resolved after the log is created.
    /// </summary>
    private ExceptionEntry? _currentException;

    // Confirm Payroll
    [ObservableProperty]
    private bool _isConfirmPayrollOpen;

    [ObservableProperty]
    private bool _isPayrollSending;

    [ObservableProperty]
    private bool _canConfirmSendToPayroll = true;

    [ObservableProperty]
    private string _sendToPayrollHint = string.Empty;

    [ObservableProperty]
    private bool _sendPayrollHintVisible;

    // Reject timesheet
    [ObservableProperty]
    private bool _isRejectTimesheetOpen;

    [ObservableProperty]
    private Guid _rejectTimesheetId;

    [ObservableProperty]
    private string _rejectTimesheetReason = string.Empty;

    [ObservableProperty]
    private bool _isRejectTimesheetSaving;

    // Generate timesheets
    [ObservableProperty]
    private bool _isConfirmGenerateTimesheetsOpen;

    [ObservableProperty]
    private bool _isGenerateTimesheetsSaving;

    [ObservableProperty]
    private string _confirmGenerateTimesheetsMessage = string.Empty;
    /// <summary>
    /// Captured when the generate dialog opens, so the confirm command uses the same dates the
    /// message showed.
    /// </summary>
    private DateOnly _generatePeriodStart;
    private DateOnly _generatePeriodEnd;

    // Timesheet employee details
    [ObservableProperty]
    private bool _isTimesheetDetailsOpen;

    [ObservableProperty]
    private string _tsDetailEmployeeName = string.Empty;

    [ObservableProperty]
    private string _tsDetailInitials = string.Empty;

    [ObservableProperty]
    private string _tsDetailDepartment = string.Empty;

    [ObservableProperty]
    private string _tsDetailPosition = string.Empty;

    [ObservableProperty]
    private string _tsDetailPeriod = string.Empty;

    [ObservableProperty]
    private string _tsDetailTotalHours = string.Empty;

    [ObservableProperty]
    private string _tsDetailLate = string.Empty;

    [ObservableProperty]
    private string _tsDetailOvertime = string.Empty;

    [ObservableProperty]
    private string _tsDetailPresent = string.Empty;

    [ObservableProperty]
    private string _tsDetailAbsent = string.Empty;

    [ObservableProperty]
    private string _tsDetailLeave = string.Empty;

    [ObservableProperty]
    private string _tsDetailHoliday = string.Empty;

    [ObservableProperty]
    private string _tsDetailAttendancePct = string.Empty;

    [ObservableProperty]
    private string _tsDetailStatus = string.Empty;

    [ObservableProperty]
    private string _tsDetailNotes = string.Empty;

    public AttendanceDialogsViewModel(
        IAttendanceService attendanceService,
        ITimesheetService timesheetService,
        IEmployeeService employeeService,
        IErrorDialogService errorDialogs,
        INotificationService notifications,
        Func<List<EmployeeSelectDto>> getEmployees,
        Func<bool> isLogsTab)
    {
        _attendanceService = attendanceService;
        _timesheetService = timesheetService;
        _employeeService = employeeService;
        _errorDialogs = errorDialogs;
        _notifications = notifications;
        _getEmployees = getEmployees;
        _isLogsTab = isLogsTab;
    }

    /// <summary>
    /// Each callback is awaited after the matching dialog's save succeeds. The logs and dashboard
    /// callbacks follow a log entry, exceptions follows a missing-time save, and timesheets follows
    /// payroll, reject and generate.
    /// </summary>
    public void SetRefreshCallbacks(
        Func<Task> dashboardRecent,
        Func<Task> logs,
        Func<Task> exceptions,
        Func<Task> timesheets)
    {
        _refreshDashboardRecent = dashboardRecent;
        _refreshLogs = logs;
        _refreshExceptions = exceptions;
        _refreshTimesheets = timesheets;
    }

    public void SetTimesheetPeriodResolver(Func<(DateOnly Start, DateOnly End)> resolver) =>
        _getSelectedTimesheetPeriod = resolver;

    /// <summary>
    /// Produces 48 half-hour slots in 12-hour form. Hour 0 maps to "12:00 AM", hour 12 stays "12:00
    /// PM", and hour 13 with m = 30 gives "01:30 PM".
    /// </summary>
    private static ObservableCollection<string> BuildLogTimeSlots()
    {
        var slots = new ObservableCollection<string>();
        for (int h = 0; h < 24; h++)
        {
            for (int m = 0; m < 60; m += 30)
            {
                var hour = h == 0 ? 12 : h > 12 ? h - 12 : h;
                var ampm = h < 12 ? "AM" : "PM";
                slots.Add($"{hour:D2}:{m:D2} {ampm}");
            }
        }
        return slots;
    }

    public void OpenNewLogDialog()
    {
        // Suppression keeps the reset of LogEmpId from clearing the selection or starting a
        // lookup. The open flag is raised only after every field is reset.
        _suppressLogEmpSearch = true;
        try
        {
            _selectedLogEmployeeId = null;
            LogEmpId = string.Empty;
            LogEmployeeSuggestions.Clear();
            IsLogEmployeeSuggestionsVisible = false;
            LogDateValue = System.DateTime.Today;
            LogSelectedAction = AttendanceStrings.ClockIn;
            LogTime = "09:00 AM";
            LogRemarks = string.Empty;
            IsLogAttendanceOpen = true;
        }
        finally
        {
            // Cleared in finally so a throwing setter can't leave typeahead permanently disabled.
            _suppressLogEmpSearch = false;
        }
    }

    [RelayCommand]
    private void AddNewLog() => OpenNewLogDialog();

    [RelayCommand]
    private void CloseLogAttendance()
    {
        IsLogEmployeeSuggestionsVisible = false;
        IsLogAttendanceOpen = false;
    }

    [RelayCommand]
    private void SelectLogEmployeeSuggestion(LogEmployeeSuggestion? suggestion)
    {
        // Null arrives when the command fires without a bound item and is ignored.
        if (suggestion == null) return;
        _suppressLogEmpSearch = true;
        try
        {
            _selectedLogEmployeeId = suggestion.Id;
            // Writing the display text under suppression keeps _selectedLogEmployeeId, so saving
            // uses this exact employee instead of re-resolving the text.
            LogEmpId = suggestion.DisplayText;
            IsLogEmployeeSuggestionsVisible = false;
        }
        finally
        {
            _suppressLogEmpSearch = false;
        }
    }

    partial void OnLogEmpIdChanged(string value)
    {
        if (_suppressLogEmpSearch)
            return;

        // Any user edit invalidates the earlier pick. The search runs unawaited, and its task is
        // discarded.
        _selectedLogEmployeeId = null;
        _ = RefreshLogEmployeeSuggestionsAsync(value);
    }

    private async Task RefreshLogEmployeeSuggestionsAsync(string? query)
    {
        // Cancels the previous pending search so its debounce delay ends early and it exits
        // without touching the list.
        _logEmpSearchCts?.Cancel();
        _logEmpSearchCts?.Dispose();
        var cts = new CancellationTokenSource();
        _logEmpSearchCts = cts;

        var q = (query ?? string.Empty).Trim();
        // Blank or whitespace input hides the list at once, with no delay and no lookup.
        if (q.Length == 0)
        {
            LogEmployeeSuggestions.Clear();
            IsLogEmployeeSuggestionsVisible = false;
            return;
        }

        try
        {
            // A 250 ms debounce. If another edit arrives within that time, this call is cancelled
            // and returns, so fast typing produces one lookup.
            await Task.Delay(250, cts.Token);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        // The dialog may have closed during the delay, and a newer search may already have
        // replaced this token.
        if (!IsLogAttendanceOpen || cts.IsCancellationRequested)
            return;

        var suggestions = await FindEmployeeSuggestionsAsync(q, cts.Token);
        // Checked again after the lookup, because a newer search may have started while it ran.
        if (cts.IsCancellationRequested)
            return;

        LogEmployeeSuggestions.Clear();
        foreach (var s in suggestions)
            LogEmployeeSuggestions.Add(s);

        // The popup shows only when at least one suggestion was found.
        IsLogEmployeeSuggestionsVisible = LogEmployeeSuggestions.Count > 0;
    }

    private async Task<List<LogEmployeeSuggestion>> FindEmployeeSuggestionsAsync(
        string q,
        CancellationToken ct)
    {
        // Keyed by employee Id, so someone found both locally and by the API appears once, with
        // the local entry kept.
        var matches = new Dictionary<Guid, LogEmployeeSuggestion>();

        foreach (var e in _getEmployees() ?? new List<EmployeeSelectDto>())
        {
            if (MatchesEmployeeSearch(e.FullName, e.EmployeeCode, e.Id, q))
                matches[e.Id] = ToLogSuggestion(e.Id, e.FullName, e.EmployeeCode);
        }

        // Single-character queries search only the local list, while two or more characters also
        // query the API.
        if (q.Length >= 2)
        {
            try
            {
                var apiMatches = await _employeeService.SearchEmployeesAsync(q)
                                  ?? new List<EmployeeListDto>();
                // Returns an empty list when a newer search has superseded this one during the API
                // call.
                if (ct.IsCancellationRequested)
                    return new List<LogEmployeeSuggestion>();

                foreach (var e in apiMatches)
                {
                    if (!matches.ContainsKey(e.Id)
                        && MatchesEmployeeSearch(e.FullName, e.EmployeeCode, e.Id, q))
                    {
                        matches[e.Id] = ToLogSuggestion(e.Id, e.FullName, e.EmployeeCode);
                    }
                }
            }
            catch (Exception ex)
            {
                // An API failure is only traced, and the local matches are still returned.
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }
        }

        // Sorted by full name and capped at 20 suggestions.
        return matches.Values.OrderBy(x => x.FullName).Take(20).ToList();
    }

    private static bool MatchesEmployeeSearch(
        string? fullName,
        string? employeeCode,
        Guid id,
        string query)
    {
        // Case-insensitive substring match on name, then code, then the Guid's text. For example,
        // "jo" matches "John Smith".
        if (fullName?.Contains(query, StringComparison.OrdinalIgnoreCase) == true) return true;
        if (employeeCode?.Contains(query, StringComparison.OrdinalIgnoreCase) == true) return true;
        if (id.ToString().Contains(query, StringComparison.OrdinalIgnoreCase)) return true;
        return false;
    }

    private static LogEmployeeSuggestion ToLogSuggestion(Guid id, string? fullName, string? employeeCode)
    {
        // Shows "Name (CODE)", or only the name when the code is blank. ResolveEmployeeIdAsync
        // parses this same form back.
        var display = string.IsNullOrWhiteSpace(employeeCode)
            ? fullName
            : $"{fullName} ({employeeCode})";
        return new LogEmployeeSuggestion(id, display!, fullName!, employeeCode);
    }

    private Task<Guid?> ResolveLogEmployeeIdAsync()
    {
        return ResolveEmployeeIdAsync(_selectedLogEmployeeId, LogEmpId);
    }

    private async Task<Guid?> ResolveEmployeeIdAsync(Guid? preselected, string? text)
    {
        // A picked suggestion wins over any text matching.
        if (preselected.HasValue)
            return preselected.Value;

        var q = text?.Trim() ?? string.Empty;
        if (q.Length == 0)
            return null;

        // Splits "Name (CODE)" text at the last " (". For "Jane Doe (E042)" this gives namePart
        // "Jane Doe" and codePart "E042", and both must match one local employee exactly, ignoring
        // case. parenIdx > 0 requires a non-empty name part.
        var parenIdx = q.LastIndexOf(" (", StringComparison.Ordinal);
        if (parenIdx > 0 && q.EndsWith(')'))
        {
            var namePart = q[..parenIdx].Trim();
            var codePart = q[(parenIdx + 2)..^1].Trim();
            var match = _getEmployees()?.FirstOrDefault(e =>
                string.Equals(e.FullName, namePart, StringComparison.OrdinalIgnoreCase)
                && string.Equals(e.EmployeeCode, codePart, StringComparison.OrdinalIgnoreCase));
            if (match != null)
                return match.Id;
        }

        // Fallback for text not in that form or with no local match. It needs an exact,
        // case-insensitive match on code, full name or Id, and the first such employee wins when
        // several share a name.
        var employees = _getEmployees();
        var local = employees?.FirstOrDefault(e =>
            string.Equals(e.EmployeeCode, q, StringComparison.OrdinalIgnoreCase)
            || string.Equals(e.FullName, q, StringComparison.OrdinalIgnoreCase)
            || string.Equals(e.Id.ToString(), q, StringComparison.OrdinalIgnoreCase));
        if (local != null)
            return local.Id;

        // Last resort is an exact match among API search results. Any failure here yields null,
        // which callers report as "employee not found".
        try
        {
            var apiResults = await _employeeService.SearchEmployeesAsync(q);
            return apiResults?.FirstOrDefault(e =>
                string.Equals(e.EmployeeCode, q, StringComparison.OrdinalIgnoreCase)
                || string.Equals(e.FullName, q, StringComparison.OrdinalIgnoreCase)
                || string.Equals(e.Id.ToString(), q, StringComparison.OrdinalIgnoreCase))?.Id;
        }
        catch { return null; }
    }

    [RelayCommand]
    private async Task ConfirmLogAttendanceAsync()
    {
        // A blank employee field returns without any message or saving state.
        if (string.IsNullOrWhiteSpace(LogEmpId)) return;
        IsLogSaving = true;
        try
        {
            var employeeId = await ResolveLogEmployeeIdAsync();
            if (!employeeId.HasValue)
            {
                _errorDialogs.ShowError(AttendanceStrings.EmployeeNotFoundTitle,
                    $"No employee found matching \"{LogEmpId}\". Search by name or employee code and try again.");
                return;
            }

            // No date picked means today.
            var dateValue = LogDateValue ?? DateTime.Today;
            var date = DateOnly.FromDateTime(dateValue);
            // Compares against the current localized strings. If neither matches, the log is sent
            // with no time at all.
            var isIn = LogSelectedAction == AttendanceStrings.ClockIn;
            var isOut = LogSelectedAction == AttendanceStrings.ClockOut;

            TimeSpan? parsedTime = null;
            // An unparseable time leaves parsedTime null. A parsed time goes into only the
            // clock-in or the clock-out field, depending on the action.
            if (DateTime.TryParse(LogTime, out var timeParsed))
                parsedTime = timeParsed.TimeOfDay;

            var dto = new CreateAttendanceLogDto(
                employeeId.Value, date,
                isIn  ? parsedTime : null,
                isOut ? parsedTime : null,
                AttendanceStatus.Present,
                AttendanceLogSource.Manual,
                string.IsNullOrWhiteSpace(LogRemarks) ? null : LogRemarks);

            // A null result leaves the dialog open with no message. Only success closes it and
            // triggers a refresh.
            var result = await _attendanceService.CreateLogAsync(dto);
            if (result != null)
            {
                IsLogAttendanceOpen = false;
                IsLogEmployeeSuggestionsVisible = false;
                _notifications.ShowSuccess(AttendanceStrings.AttendanceTitle, "Attendance logged successfully.");
                // Reloads whichever list the user is currently looking on.
                if (_isLogsTab())
                    await _refreshLogs();
                else
                    await _refreshDashboardRecent();
            }
        }
        catch (ApiException apiEx)   { _errorDialogs.ShowError("Log Attendance", string.IsNullOrWhiteSpace(apiEx.Message) ? "Request failed." : apiEx.Message); }
        catch (Exception ex)         { _errorDialogs.ShowError("Log Attendance", ex.Message); }
        finally                      { IsLogSaving = false; }
    }

    public bool IsMissingEmployeeReadOnly => !IsMissingStandalone;

    partial void OnMissingEmployeeChanged(string value)
    {
        // Edits are ignored when the dialog was opened from an exception, since the employee field
        // is read-only then.
        if (_suppressMissingEmpSearch || !IsMissingStandalone)
            return;

        // A user edit drops any earlier pick, so the text is resolved again on save.
        _selectedMissingEmployeeId = null;
        _ = RefreshMissingEmployeeSuggestionsAsync(value);
    }

    [RelayCommand]
    private void SelectMissingEmployeeSuggestion(LogEmployeeSuggestion? suggestion)
    {
        if (suggestion == null) return;
        // Suppressed so writing the picked display text keeps _selectedMissingEmployeeId.
        _suppressMissingEmpSearch = true;
        try
        {
            _selectedMissingEmployeeId = suggestion.Id;
            MissingEmployee = suggestion.DisplayText;
            IsMissingEmployeeSuggestionsVisible = false;
        }
        finally
        {
            _suppressMissingEmpSearch = false;
        }
    }

    /// <summary>
    /// Same debounce-and-replace search as the log dialog, feeding MissingEmployeeSuggestions and
    /// stopping when the missing-time dialog has closed.
    /// </summary>
    private async Task RefreshMissingEmployeeSuggestionsAsync(string? query)
    {
        _missingEmpSearchCts?.Cancel();
        _missingEmpSearchCts?.Dispose();
        var cts = new CancellationTokenSource();
        _missingEmpSearchCts = cts;

        var q = (query ?? string.Empty).Trim();
        if (q.Length == 0)
        {
            MissingEmployeeSuggestions.Clear();
            IsMissingEmployeeSuggestionsVisible = false;
            return;
        }

        try
        {
            await Task.Delay(250, cts.Token);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        if (!IsAddMissingTimeOpen || cts.IsCancellationRequested)
            return;

        var suggestions = await FindEmployeeSuggestionsAsync(q, cts.Token);
        if (cts.IsCancellationRequested)
            return;

        MissingEmployeeSuggestions.Clear();
        foreach (var s in suggestions)
            MissingEmployeeSuggestions.Add(s);

        IsMissingEmployeeSuggestionsVisible = MissingEmployeeSuggestions.Count > 0;
    }

    public void OpenAddMissingTime(ExceptionEntry entry)
    {
        // Prefills the dialog from the exception with suppression on, so setting MissingEmployee
        // doesn't trigger a search. The employee is fixed by the entry's Id.
        _suppressMissingEmpSearch = true;
        try
        {
            _currentException = entry;
            IsMissingStandalone = false;
            _selectedMissingEmployeeId = entry.EmployeeId;
            MissingEmployee = entry.EmployeeName;
            MissingEmployeeSuggestions.Clear();
            IsMissingEmployeeSuggestionsVisible = false;
            MissingDate = entry.Date;
            // Midnight of the exception's date. SaveMissingEntryAsync turns it back into the same
            // DateOnly.
            MissingDateValue = entry.RawDate.ToDateTime(TimeOnly.MinValue);
            MissingClockIn = entry.Detail1Value;   // detail1 is ClockIn
            MissingClockOut = string.Empty;
            MissingReason = string.Empty;
            IsAddMissingTimeOpen = true;
        }
        finally
        {
            _suppressMissingEmpSearch = false;
        }
    }

    public void OpenAddMissingTimeBlank()
    {
        // Blank mode with an editable employee and today's date. MissingDate uses a fixed
        // MM/dd/yyyy pattern rather than the current culture.
        _suppressMissingEmpSearch = true;
        try
        {
            _currentException = null;
            IsMissingStandalone = true;
            _selectedMissingEmployeeId = null;
            MissingEmployee = string.Empty;
            MissingEmployeeSuggestions.Clear();
            IsMissingEmployeeSuggestionsVisible = false;
            MissingDate = DateTime.Today.ToString("MM/dd/yyyy");
            MissingDateValue = DateTime.Today;
            MissingClockIn = string.Empty;
            MissingClockOut = string.Empty;
            MissingReason = string.Empty;
            IsAddMissingTimeOpen = true;
        }
        finally
        {
            _suppressMissingEmpSearch = false;
        }
    }

    [RelayCommand]
    private void CloseAddMissingTime()
    {
        IsMissingEmployeeSuggestionsVisible = false;
        IsAddMissingTimeOpen = false;
    }

    [RelayCommand]
    private async Task SaveMissingEntryAsync()
    {
        // The saving flag covers the whole method, and finally always clears it, including on the
        // early returns.
        IsMissingSaving = true;
        try
        {
            Guid employeeId;
            DateOnly date;

            if (IsMissingStandalone)
            {
                // Standalone mode needs a typed employee. It is resolved through a picked
                // suggestion, "Name (CODE)", or an exact code, name or Id.
                var name = MissingEmployee?.Trim() ?? string.Empty;
                if (string.IsNullOrWhiteSpace(name))
                {
                    _errorDialogs.ShowError(AttendanceStrings.EmployeeNotFoundTitle, "Please enter an employee name or ID.");
                    return;
                }

                var resolved = await ResolveEmployeeIdAsync(_selectedMissingEmployeeId, name);
                if (!resolved.HasValue)
                {
                    _errorDialogs.ShowError(AttendanceStrings.EmployeeNotFoundTitle,
                        $"No employee found matching \"{name}\". Search by name or employee code and try again.");
                    return;
                }

                employeeId = resolved.Value;
                // Uses the picked date, or today when none is set.
                date = MissingDateValue.HasValue
                    ? DateOnly.FromDateTime(MissingDateValue.Value)
                    : DateOnly.FromDateTime(DateTime.Today);
            }
            else
            {
                // Returns silently if the exception context is missing.
                if (_currentException is null) return;
                employeeId = _currentException.EmployeeId;
                // A date edited in the dialog takes precedence over the exception's own date.
                date = MissingDateValue.HasValue
                    ? DateOnly.FromDateTime(MissingDateValue.Value)
                    : _currentException.RawDate;
            }

            TimeSpan? clockIn = null, clockOut = null;
            // Either time may be blank or unparseable and is then sent as null.
            if (DateTime.TryParse(MissingClockIn, out var inParsed)) clockIn = inParsed.TimeOfDay;
            if (DateTime.TryParse(MissingClockOut, out var outParsed)) clockOut = outParsed.TimeOfDay;

            var dto = new CreateAttendanceLogDto(
                employeeId, date, clockIn, clockOut,
                AttendanceStatus.Present,
                AttendanceLogSource.Manual,
                string.IsNullOrWhiteSpace(MissingReason) ? null : MissingReason);

            var result = await _attendanceService.CreateLogAsync(dto);
            if (result != null)
            {
                // The exception is resolved only after the log has been created, and its note
                // records the raw clock-in and clock-out text as typed.
                if (!IsMissingStandalone && _currentException is not null)
                {
                    var resolveDto = new ResolveAttendanceExceptionDto(
                        _currentException.Id,
                        AttendanceExceptionStatus.Resolved,
                        $"Missing time added: {MissingClockIn} - {MissingClockOut}");
                    await _attendanceService.ResolveExceptionAsync(_currentException.Id, resolveDto);
                }

                // This runs only when the log was created. A null result leaves the dialog open
                // with no message.
                IsAddMissingTimeOpen = false;
                _notifications.ShowSuccess(AttendanceStrings.ExceptionsTitle, "Missing time entry saved successfully.");
                await _refreshExceptions();
            }
        }
        catch (ApiException apiEx)  { _errorDialogs.ShowError("Missing Time", string.IsNullOrWhiteSpace(apiEx.Message) ? "Request failed." : apiEx.Message); }
        catch (Exception ex)        { _errorDialogs.ShowError("Missing Time", ex.Message); }
        finally                     { IsMissingSaving = false; }
    }

    private (DateOnly Start, DateOnly End) ResolveSelectedTimesheetPeriod()
    {
        // Uses the host's selected period when a resolver is set. Otherwise it uses the first of
        // the current month through today, so on the 17th it covers the 1st to the 17th.
        if (_getSelectedTimesheetPeriod is not null)
            return _getSelectedTimesheetPeriod();

        var now = DateOnly.FromDateTime(DateTime.Today);
        return (new DateOnly(now.Year, now.Month, 1), now);
    }

    /// <summary>
    /// Runs each time the payroll dialog opens and sets the confirm flag and hint. A null response,
    /// an invalid period, a blocked send or an exception each disable confirmation and show a hint.
    /// </summary>
    private async Task RefreshSendToPayrollEligibilityAsync()
    {
        try
        {
            var (start, end) = ResolveSelectedTimesheetPeriod();
            var eligibility = await _timesheetService.GetSendToPayrollEligibilityAsync(start, end);

            if (eligibility is null)
            {
                CanConfirmSendToPayroll = false;
                SendToPayrollHint = Res("Pay_HintCouldNotVerify");
                SendPayrollHintVisible = true;
                return;
            }

            if (!eligibility.PeriodIsValid)
            {
                CanConfirmSendToPayroll = false;
                // The server's period error is localized when it is one of the known phrases and
                // shown as-is otherwise. A blank error falls back to the generic invalid-period
                // text.
                SendToPayrollHint = LocalizePayrollHint(eligibility.PeriodError) ?? Res("Pay_HintInvalidPeriod");
                SendPayrollHintVisible = true;
                return;
            }

            CanConfirmSendToPayroll = eligibility.CanSend;
            // When sending is blocked, the server's reason is preferred. Without one, the hint
            // depends on whether any timesheets are approved: zero gives "no approved", and
            // otherwise "not ready".
            SendToPayrollHint = eligibility.CanSend
                ? string.Empty
                : LocalizePayrollHint(eligibility.BlockingReason)
                  ?? (eligibility.ApprovedCount == 0
                      ? Res("Pay_HintNoApproved")
                      : Res("Pay_HintNotReady"));
            SendPayrollHintVisible = !eligibility.CanSend;
        }
        catch (Exception ex)
        {
            CanConfirmSendToPayroll = false;
            // Exception text is shown directly as the hint.
            SendToPayrollHint = ex.Message;
            SendPayrollHintVisible = true;
        }
    }

    /// <summary>
    /// Looks up a string in the WPF application's resources. It returns the key itself when there
    /// is no current application or the resource isn't a string.
    /// </summary>
    private static string Res(string key) =>
        System.Windows.Application.Current?.Resources[key] as string ?? key;

    /// <summary>Maps common API English messages to localized text.</summary>
    private static string? LocalizePayrollHint(string? raw)
    {
        // Blank input returns null so callers can apply their own fallback. Matching is exact on
        // trimmed text, and unknown messages come back untrimmed.
        if (string.IsNullOrWhiteSpace(raw)) return null;
        var value = raw.Trim();

        return value switch
        {
            "No approved timesheets found for this period." => Res("Pay_HintNoApproved"),
            "No approved timesheets for this period." => Res("Pay_HintNoApproved"),
            "No approved timesheets found. Only approved timesheets can be sent to payroll." =>
                Res("Pay_HintNoApprovedLong"),
            "Timesheets are not ready to send to payroll." => Res("Pay_HintNotReady"),
            "Invalid period." => Res("Pay_HintInvalidPeriod"),
            "Could not verify timesheets for this period." => Res("Pay_HintCouldNotVerify"),
            _ => raw
        };
    }

    /// <summary>
    /// Every opening triggers a fresh eligibility check. Until it finishes, CanConfirmSendToPayroll
    /// holds whatever the previous check set, starting from true.
    /// </summary>
    partial void OnIsConfirmPayrollOpenChanged(bool value)
    {
        if (value)
            _ = RefreshSendToPayrollEligibilityAsync();
    }

    public void OpenConfirmPayrollDialog()
    {
        IsConfirmPayrollOpen = true;
    }

    [RelayCommand]
    private void SendToPayroll() => OpenConfirmPayrollDialog();

    [RelayCommand]
    private void CloseConfirmPayroll()
    {
        IsConfirmPayrollOpen = false;
    }

    [RelayCommand]
    private async Task ConfirmSendToPayrollAsync()
    {
        // Relies on the last eligibility check. Its hint doubles as the error message, with a
        // generic sentence when the hint is blank.
        if (!CanConfirmSendToPayroll)
        {
            _errorDialogs.ShowError(
                AttendanceStrings.TimesheetsTitle,
                string.IsNullOrWhiteSpace(SendToPayrollHint)
                    ? "You cannot send to payroll right now."
                    : SendToPayrollHint);
            return;
        }

        IsPayrollSending = true;
        try
        {
            // The period is resolved again here rather than reused from the eligibility check.
            var (start, end) = ResolveSelectedTimesheetPeriod();
            var dto = new SendToPayrollDto(start, end, null);
            var result = await _timesheetService.SendToPayrollAsync(dto);

            // A response without a value counts as failure, and the dialog stays open.
            if (!result.HasValue)
            {
                _errorDialogs.ShowError(AttendanceStrings.TimesheetsTitle, AttendanceStrings.RequestFailed);
                return;
            }

            _notifications.ShowSuccess(
                AttendanceStrings.TimesheetsTitle,
                "Timesheets sent and payroll updated.");
            IsConfirmPayrollOpen = false;
            await _refreshTimesheets();
        }
        catch (ApiException apiEx)
        {
            _errorDialogs.ShowError(AttendanceStrings.TimesheetsTitle,
                string.IsNullOrWhiteSpace(apiEx.Message) ? AttendanceStrings.RequestFailed : apiEx.Message);
        }
        catch (Exception ex)
        {
            _errorDialogs.ShowError(AttendanceStrings.TimesheetsTitle, ex.Message);
        }
        finally
        {
            IsPayrollSending = false;
        }
    }

    public void OpenRejectTimesheetDialog(Guid timesheetId)
    {
        // The reason is cleared on each opening so an earlier rejection's text isn't reused.
        RejectTimesheetId = timesheetId;
        RejectTimesheetReason = string.Empty;
        IsRejectTimesheetOpen = true;
    }

    [RelayCommand]
    private void CloseRejectTimesheet()
    {
        IsRejectTimesheetOpen = false;
    }

    [RelayCommand]
    private async Task ConfirmRejectTimesheetAsync()
    {
        // An empty id returns silently. A reason is required, and it is trimmed before sending.
        if (RejectTimesheetId == Guid.Empty) return;
        if (string.IsNullOrWhiteSpace(RejectTimesheetReason))
        {
            _errorDialogs.ShowError(AttendanceStrings.TimesheetsTitle, AttendanceStrings.TimesheetRejectReasonRequired);
            return;
        }

        IsRejectTimesheetSaving = true;
        try
        {
            var dto = new UpdateTimesheetStatusDto(RejectTimesheetId, TimesheetStatus.Rejected, RejectTimesheetReason.Trim());
            var result = await _timesheetService.UpdateTimesheetStatusAsync(RejectTimesheetId, dto);
            // A null result counts as failure, and the dialog stays open.
            if (result == null)
            {
                _errorDialogs.ShowError(AttendanceStrings.TimesheetsTitle, AttendanceStrings.RequestFailed);
                return;
            }

            IsRejectTimesheetOpen = false;
            _notifications.ShowSuccess(AttendanceStrings.TimesheetsTitle, "Timesheet rejected successfully.");
            await _refreshTimesheets();
        }
        catch (ApiException apiEx)
        {
            _errorDialogs.ShowError(AttendanceStrings.TimesheetsTitle,
                string.IsNullOrWhiteSpace(apiEx.Message) ? AttendanceStrings.RequestFailed : apiEx.Message);
        }
        catch (Exception ex)
        {
            _errorDialogs.ShowError(AttendanceStrings.TimesheetsTitle, ex.Message);
        }
        finally
        {
            IsRejectTimesheetSaving = false;
        }
    }

    public void OpenConfirmGenerateTimesheetsDialog(DateOnly periodStart, DateOnly periodEnd)
    {
        _generatePeriodStart = periodStart;
        _generatePeriodEnd = periodEnd;
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // Both dates use the current culture's short date pattern ("d") inside the localized
        // confirmation format.
        ConfirmGenerateTimesheetsMessage = string.Format(
            culture,
            AttendanceStrings.GenerateTimesheetsConfirmFmt,
            periodStart.ToString("d", culture),
            periodEnd.ToString("d", culture));
        IsConfirmGenerateTimesheetsOpen = true;
    }

    [RelayCommand]
    private void CloseConfirmGenerateTimesheets()
    {
        IsConfirmGenerateTimesheetsOpen = false;
    }

    [RelayCommand]
    private async Task ConfirmGenerateTimesheetsAsync()
    {
        IsGenerateTimesheetsSaving = true;
        try
        {
            var count = await _timesheetService.GenerateTimesheetsAsync(_generatePeriodStart, _generatePeriodEnd);
            // A null count means the request failed. On success, the number of generated
            // timesheets fills the success message.
            if (count == null)
            {
                _errorDialogs.ShowError(AttendanceStrings.TimesheetsTitle, AttendanceStrings.RequestFailed);
                return;
            }

            _notifications.ShowSuccess(
                AttendanceStrings.TimesheetsTitle,
                string.Format(
                    System.Globalization.CultureInfo.CurrentCulture,
                    AttendanceStrings.GenerateTimesheetsSuccessFmt,
                    count.Value));
            IsConfirmGenerateTimesheetsOpen = false;
            await _refreshTimesheets();
        }
        catch (ApiException apiEx)
        {
            _errorDialogs.ShowError(AttendanceStrings.TimesheetsTitle,
                string.IsNullOrWhiteSpace(apiEx.Message) ? AttendanceStrings.RequestFailed : apiEx.Message);
        }
        catch (Exception ex)
        {
            _errorDialogs.ShowError(AttendanceStrings.TimesheetsTitle, ex.Message);
        }
        finally
        {
            IsGenerateTimesheetsSaving = false;
        }
    }

    /// <summary>
    /// Copies one timesheet into display strings. Blank department, position or notes show a dash,
    /// hours use two decimals and attendance uses one, so 7.5 hours shows as "7.50 h" in en-US and
    /// 92.46 shows as "92.5%".
    /// </summary>
    public void OpenTimesheetDetailsDialog(TimesheetDto dto)
    {
        const string dash = "—";
        var culture = System.Globalization.CultureInfo.CurrentCulture;

        TsDetailEmployeeName = dto.EmployeeName;
        TsDetailInitials = AttendanceUiFormatter.GetInitials(dto.EmployeeName);
        TsDetailDepartment = string.IsNullOrWhiteSpace(dto.DepartmentName) ? dash : dto.DepartmentName!;
        TsDetailPosition = string.IsNullOrWhiteSpace(dto.PositionTitle) ? dash : dto.PositionTitle!;
        TsDetailPeriod = $"{dto.PeriodStart.ToString("d", culture)} – {dto.PeriodEnd.ToString("d", culture)}";
        TsDetailTotalHours = string.Format(culture, "{0:N2} h", dto.TotalWorkHours);
        TsDetailLate = string.Format(culture, "{0:N2} h", dto.LateHours);
        TsDetailOvertime = string.Format(culture, "{0:N2} h", dto.OvertimeHours);
        TsDetailPresent = dto.PresentDays.ToString(culture);
        TsDetailAbsent = dto.AbsentDays.ToString(culture);
        TsDetailLeave = dto.LeaveDays.ToString(culture);
        TsDetailHoliday = dto.HolidayDays.ToString(culture);
        TsDetailAttendancePct = string.Format(culture, "{0:N1}%", dto.AttendancePercentage);
        TsDetailStatus = dto.StatusName;
        TsDetailNotes = string.IsNullOrWhiteSpace(dto.Notes) ? dash : dto.Notes!;
        IsTimesheetDetailsOpen = true;
    }

    [RelayCommand]
    private void CloseTimesheetDetails()
    {
        IsTimesheetDetailsOpen = false;
    }
}
