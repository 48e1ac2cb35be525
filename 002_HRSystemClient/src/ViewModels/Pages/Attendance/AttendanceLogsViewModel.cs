/*
 * Shows a paged, filterable list of attendance logs and lets the user delete one. Changes to the
 * search text, department, status or date filters go through generated change hooks. The search
 * text waits 350 ms before reloading, while the other filters go back to page 1 and reload at
 * once. LoadLogsAsync turns the current filters into a filter DTO and asks the service for one
 * page. A version counter throws away results from loads that a newer one has overtaken. Busy and
 * error state go back to the owner through callbacks, and department names can only become ids
 * after SyncDepartmentsFromMaster has supplied the list.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Client.Helpers;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Pages.Attendance;
using HRSystem.Domain.Enums;
using System.Windows;

namespace HRSystem.Client.ViewModels.Pages.Attendance;

public partial class AttendanceLogsViewModel : ObservableObject
{
    /// <summary>
    /// Sent to the service as the page size and also used to work out the total page count and the
    /// result range text, so these stay consistent.
    /// </summary>
    private const int PageSize = 20;
    private readonly IAttendanceService _attendanceService;
    private readonly ISessionManager _sessionManager;
    private readonly INotificationService _notifications;
    private readonly IErrorDialogService _errorDialogs;
    private readonly Action<bool> _setBusy;
    private readonly Action<string?> _setError;
    private readonly Func<Task> _onLogDeleted;
    /// <summary>
    /// Lets a department name shown in the list be turned back into its Id, matched by exact name;
    /// it stays null until SyncDepartmentsFromMaster is called.
    /// </summary>
    private List<DepartmentSelectDto>? _departmentSelectList;
    /// <summary>
    /// Belongs to the pending debounced search and is replaced on every search-text change.
    /// </summary>
    private CancellationTokenSource? _searchCts;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasActiveLogsFilters))]
    private DateTime? _logsFilterDate;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasActiveLogsFilters))]
    private string _logsSearchText = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasActiveLogsFilters))]
    private string _logsSelectedDepartment = AttendanceStrings.AllDepartments;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasActiveLogsFilters))]
    private string _logsSelectedStatus = AttendanceStrings.LogsStatusPlaceholder;

    [ObservableProperty]
    private string _logsPaginationInfo = AttendanceStrings.LogsPaginationEmpty;

    [ObservableProperty]
    private int _logsCurrentPage = 1;

    [ObservableProperty]
    private int _logsTotalPages = 1;

    public ObservableCollection<PageItem> LogsPageItems { get; } = new();
    /// <summary>
    /// Holds the status filter as a key that does not depend on the display language, derived from
    /// the localized text; an empty string means no status filter.
    /// </summary>
    private string _selectedStatusKey = "";
    public ObservableCollection<string> LogsDepartments { get; } = new() { AttendanceStrings.AllDepartments };
    public ObservableCollection<string> LogsStatuses { get; } =
    [
        AttendanceStrings.LogsStatusPlaceholder,
        AttendanceStrings.StatusPresent,
        AttendanceStrings.StatusLate,
        AttendanceStrings.StatusAbsent,
        AttendanceStrings.StatusOnLeave
    ];

    public ObservableCollection<AttendanceLogsEntry> LogsEntries { get; } = new();

    public AttendanceLogsViewModel(
        IAttendanceService attendanceService,
        ISessionManager sessionManager,
        INotificationService notifications,
        IErrorDialogService errorDialogs,
        Action<bool> setBusy,
        Action<string?> setError,
        Func<Task>? onLogDeleted = null)
    {
        _attendanceService = attendanceService;
        _sessionManager = sessionManager;
        _notifications = notifications;
        _errorDialogs = errorDialogs;
        _setBusy = setBusy;
        _setError = setError;
        // A no-op default lets DeleteLogAsync always await the callback without a null check.
        _onLogDeleted = onLogDeleted ?? (() => Task.CompletedTask);
    }

    /// <summary>
    /// Worked out again from the current user on every read, and no change notification is raised
    /// for it.
    /// </summary>
    public bool CanDeleteLog => PermissionHelper.HasPermission(_sessionManager.CurrentUser, "Attendance", "Delete");

    public bool CanGoPrevLogsPage => LogsCurrentPage > 1;
    public bool CanGoNextLogsPage => LogsCurrentPage < LogsTotalPages;

    [RelayCommand]
    private async Task LogsGoToPage(int? page)
    {
        // Ignores a missing page, a page out of range, or the current page, so clicking the active
        // page does not reload.
        if (!page.HasValue || page.Value < 1 || page.Value > LogsTotalPages || page.Value == LogsCurrentPage)
            return;
        LogsCurrentPage = page.Value;
        await LoadLogsAsync();
    }

    /// <summary>
    /// Builds one item per page; for example, 3 total pages with current page 2 gives items 1, 2
    /// and 3, with 2 marked as current.
    /// </summary>
    private void BuildLogsPageItems()
    {
        LogsPageItems.Clear();
        for (var i = 1; i <= LogsTotalPages; i++)
            LogsPageItems.Add(new PageItem(i, i == LogsCurrentPage));
        // These two properties are computed, so the view only learns that they changed through
        // these explicit notifications.
        OnPropertyChanged(nameof(CanGoPrevLogsPage));
        OnPropertyChanged(nameof(CanGoNextLogsPage));
    }

    public bool HasActiveLogsFilters =>
        !string.IsNullOrEmpty(LogsSearchText)
        || LogsSelectedDepartment != AttendanceStrings.AllDepartments
        || LogsSelectedStatus != AttendanceStrings.LogsStatusPlaceholder
        || LogsFilterDate.HasValue;

    /// <summary>
    /// Set while ClearLogsFilters resets the filters so the change hooks skip their reloads, which
    /// leaves one load instead of up to four.
    /// </summary>
    private bool _isClearingLogsFilters;
    /// <summary>
    /// Goes up at the start of each LoadLogsAsync; a run applies its results, its error or the busy
    /// reset only while it is still the latest.
    /// </summary>
    private int _logsLoadVersion;

    [RelayCommand]
    private async Task ClearLogsFilters()
    {
        _isClearingLogsFilters = true;
        LogsSearchText = string.Empty;
        LogsSelectedDepartment = AttendanceStrings.AllDepartments;
        LogsSelectedStatus = AttendanceStrings.LogsStatusPlaceholder;
        LogsFilterDate = null;
        _isClearingLogsFilters = false;
        // Set after the flag is cleared, and this needs no guard because no shown hook reloads on
        // a page change.
        LogsCurrentPage = 1;
        await LoadLogsAsync();
    }

    private async Task DebouncedSearchAsync(CancellationToken ct)
    {
        try
        {
            // A newer keystroke cancels the token, so this throws OperationCanceledException and
            // the load never runs.
            await Task.Delay(350, ct);
            if (ct.IsCancellationRequested) return;
            LogsCurrentPage = 1;
            await LoadLogsAsync();
        }
        catch (OperationCanceledException)
        {
            // Newer keystroke invalidated this run
        }
    }

    partial void OnLogsSearchTextChanged(string value)
    {
        if (_isClearingLogsFilters) return;
        // The previous pending search is cancelled and disposed before a new source is made; the
        // task is started and not awaited.
        _searchCts?.Cancel();
        _searchCts?.Dispose();
        _searchCts = new CancellationTokenSource();
        _ = DebouncedSearchAsync(_searchCts.Token);
    }

    partial void OnLogsSelectedDepartmentChanged(string value)
    {
        if (_isClearingLogsFilters) return;
        LogsCurrentPage = 1;
        _ = LoadLogsAsync();
    }

    partial void OnLogsSelectedStatusChanged(string value)
    {
        // The key is worked out before the clearing check, so it is reset to empty even during
        // ClearLogsFilters, where LoadLogsAsync then reads it.
        _selectedStatusKey = value == AttendanceStrings.StatusPresent ? "Present"
            : value == AttendanceStrings.StatusLate ? "Late"
            : value == AttendanceStrings.StatusAbsent ? "Absent"
            : value == AttendanceStrings.StatusOnLeave ? "OnLeave"
            : "";
        if (_isClearingLogsFilters) return;
        LogsCurrentPage = 1;
        _ = LoadLogsAsync();
    }

    partial void OnLogsFilterDateChanged(DateTime? value)
    {
        if (_isClearingLogsFilters) return;
        LogsCurrentPage = 1;
        _ = LoadLogsAsync();
    }

    public void RefreshLocalized()
    {
        // The key is saved first because assigning LogsSelectedStatus below runs the status hook,
        // which works the key out again from the new text.
        var savedStatus = _selectedStatusKey;

        LogsStatuses.Clear();
        LogsStatuses.Add(AttendanceStrings.LogsStatusPlaceholder);
        LogsStatuses.Add(AttendanceStrings.StatusPresent);
        LogsStatuses.Add(AttendanceStrings.StatusLate);
        LogsStatuses.Add(AttendanceStrings.StatusAbsent);
        LogsStatuses.Add(AttendanceStrings.StatusOnLeave);

        // When the translated text differs from the current value, this assignment runs the status
        // hook, which goes back to page 1 and reloads.
        LogsSelectedStatus = savedStatus switch
        {
            "Present" => AttendanceStrings.StatusPresent,
            "Late" => AttendanceStrings.StatusLate,
            "Absent" => AttendanceStrings.StatusAbsent,
            "OnLeave" => AttendanceStrings.StatusOnLeave,
            _ => AttendanceStrings.LogsStatusPlaceholder
        };

        if (LogsDepartments.Count > 0)
        {
            // Entry 0 is always the all-departments placeholder; a real department name is kept as
            // it is, and only the placeholder selection follows the new text.
            var wasAll = LogsSelectedDepartment == LogsDepartments[0];
            LogsDepartments[0] = AttendanceStrings.AllDepartments;
            if (wasAll) LogsSelectedDepartment = AttendanceStrings.AllDepartments;
        }
    }

    public void SyncDepartmentsFromMaster(IReadOnlyList<DepartmentSelectDto>? departments)
    {
        // Copies the given list; null leaves only the placeholder entry, and neither the selected
        // department nor the data is reloaded here.
        _departmentSelectList = departments?.ToList();
        LogsDepartments.Clear();
        LogsDepartments.Add(AttendanceStrings.AllDepartments);
        if (_departmentSelectList != null)
        {
            foreach (var d in _departmentSelectList)
                LogsDepartments.Add(d.Name);
        }
    }

    public async Task LoadLogsAsync()
    {
        var loadVersion = ++_logsLoadVersion;
        _setBusy(true);
        _setError(null);
        try
        {
            Guid? departmentId = null;
            // If no name matches, for example before departments are synced, departmentId stays
            // null and no department filter is sent.
            if (LogsSelectedDepartment != AttendanceStrings.AllDepartments && _departmentSelectList != null)
            {
                var match = _departmentSelectList.FirstOrDefault(d => d.Name == LogsSelectedDepartment);
                departmentId = match?.Id;
            }

            AttendanceStatus? status = _selectedStatusKey switch
            {
                "Present" => AttendanceStatus.Present,
                "Late" => AttendanceStatus.Late,
                "Absent" => AttendanceStatus.Absent,
                "OnLeave" => AttendanceStatus.OnLeave,
                _ => null
            };

            // The time of day is dropped, and the same date goes in as both From and To, so the
            // filter covers that single day.
            DateOnly? dateFrom = LogsFilterDate.HasValue ? DateOnly.FromDateTime(LogsFilterDate.Value) : null;

            var filter = new AttendanceLogFilterDto(
                SearchTerm: string.IsNullOrWhiteSpace(LogsSearchText) ? null : LogsSearchText,
                DepartmentId: departmentId,
                DateFrom: dateFrom,
                DateTo: dateFrom,
                Status: status,
                Page: LogsCurrentPage,
                PageSize: PageSize,
                SortBy: "Date",
                SortDescending: true);

            var paged = await _attendanceService.GetLogsAsync(filter);
            // A newer load has started since this one; its results take precedence.
            if (loadVersion != _logsLoadVersion) return;

            LogsEntries.Clear();
            if (paged is not null)
            {
                LogsTotalPages = PaginationFormatter.TotalPages(paged.TotalCount, PageSize);
                // If the current page lies past the last page (e.g. after a delete), the last page
                // is loaded instead.
                if (LogsCurrentPage > LogsTotalPages && LogsTotalPages > 0)
                {
                    LogsCurrentPage = LogsTotalPages;
                    await LoadLogsAsync();
                    return;
                }
                LogsPaginationInfo = PaginationFormatter.FormatResultRange(LogsCurrentPage, PageSize, paged.TotalCount, "results");
                BuildLogsPageItems();

                // When Items is null the list stays empty while the pagination still updates.
                if (paged.Items != null)
                {
                    foreach (var item in paged.Items)
                        LogsEntries.Add(new AttendanceLogsEntry(
                            item.Id,
                            item.EmployeeId,
                            item.EmployeeName,
                            item.EmployeeCode ?? "—",
                            AttendanceUiFormatter.GetInitials(item.EmployeeName),
                            AttendanceUiFormatter.FormatDate(item.Date),
                            AttendanceUiFormatter.FormatTime(item.CheckInTime),
                            AttendanceUiFormatter.FormatTime(item.CheckOutTime),
                            AttendanceUiFormatter.FormatHours(item.TotalHours),
                            item.StatusName));
                }
            }
        }
        catch (ApiException ex)
        {
            // Errors from an overtaken load are dropped so they do not overwrite the state of the
            // newer load.
            if (loadVersion != _logsLoadVersion) return;
            _setError(string.IsNullOrWhiteSpace(ex.Message) ? AttendanceStrings.LogsLoadFailed : ex.Message);
        }
        catch (Exception ex)
        {
            if (loadVersion != _logsLoadVersion) return;
            _setError(ex.Message);
        }
        finally
        {
            // Only the latest load clears busy, so an older load that finishes late cannot hide
            // the indicator of a newer one.
            if (loadVersion == _logsLoadVersion) _setBusy(false);
        }
    }

    [RelayCommand]
    private void ViewEmployeeAttendance(AttendanceLogsEntry entry)
    {
        // Navigation is done by a message through the default messenger; nothing happens here
        // unless a recipient is registered.
        WeakReferenceMessenger.Default.Send(new NavigateToEmployeeAttendanceMessage(entry.EmployeeGuid));
    }

    [RelayCommand]
    private async Task DeleteLogAsync(AttendanceLogsEntry? entry)
    {
        // Permission is checked again here, since the command can run whatever the view shows.
        if (entry == null || !CanDeleteLog)
            return;
        // A modal confirmation; any answer other than Yes cancels without calling the service.
        var confirm = MessageBox.Show(
            string.Format(System.Globalization.CultureInfo.CurrentCulture, AttendanceStrings.DeleteLogConfirmFmt, entry.Name, entry.Date),
            AttendanceStrings.DeleteLogTitle,
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning);
        if (confirm != MessageBoxResult.Yes)
            return;

        _setBusy(true);
        _setError(null);
        try
        {
            var ok = await _attendanceService.DeleteLogAsync(entry.Id);
            // A false result shows an error dialog and skips both the reload and the callback.
            if (!ok)
            {
                _errorDialogs.ShowError(AttendanceStrings.DeleteLogTitle, AttendanceStrings.DeleteLogFailed);
                return;
            }

            _notifications.ShowSuccess(AttendanceStrings.AttendanceTitle, AttendanceStrings.DeleteLogSuccess);
            // The reload reports its own failures through _setError; exceptions from the owner
            // callback land in the dialogs below.
            await LoadLogsAsync();
            await _onLogDeleted();
        }
        catch (ApiException ex)
        {
            _errorDialogs.ShowError(AttendanceStrings.DeleteLogTitle, string.IsNullOrWhiteSpace(ex.Message) ? AttendanceStrings.DeleteLogFailed : ex.Message);
        }
        catch (Exception ex)
        {
            _errorDialogs.ShowError(AttendanceStrings.DeleteLogTitle, ex.Message);
        }
        finally
        {
            // Busy is cleared without a version check, even though the awaited reload already
            // cleared it.
            _setBusy(false);
        }
    }

    [RelayCommand]
    private async Task SearchLogs()
    {
        // A manual search always starts again from page 1.
        LogsCurrentPage = 1;
        await LoadLogsAsync();
    }

    [RelayCommand]
    private async Task LogsNextPage()
    {
        // Mirrors CanGoNextLogsPage, so the last page does not reload.
        if (LogsCurrentPage < LogsTotalPages)
        {
            LogsCurrentPage++;
            await LoadLogsAsync();
        }
    }

    [RelayCommand]
    private async Task LogsPrevPage()
    {
        // Mirrors CanGoPrevLogsPage, so page 1 does not reload.
        if (LogsCurrentPage > 1)
        {
            LogsCurrentPage--;
            await LoadLogsAsync();
        }
    }
}
