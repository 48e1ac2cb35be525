/*
 * Drives an attendance-exceptions page: it loads a filtered, paged list of exceptions plus a
 * month-to-date summary, and turns them into display rows, stat cards and page buttons. Filter
 * property setters reset to page 1 and reload through their change handlers, with search text
 * debounced and a clearing flag that suppresses the handlers during a bulk reset. Every reload
 * goes through LoadExceptionsAsync, which stamps each call with a version so only the newest load
 * updates state or clears the busy flag. RefreshLocalized re-renders cached data in the current
 * language, and commands detect missing punches or resolve exceptions and then reload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Client.Services;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages.Attendance;

public partial class AttendanceExceptionsViewModel(
    IAttendanceService attendanceService,
    IErrorDialogService errorDialogs,
    Action<bool> setBusy,
    Action<string> setError,
    AttendanceDialogsViewModel dialogs,
    INotificationService notifications) : ObservableObject
{
    /// <summary>
    /// Busy state and error text are reported through the setBusy and setError callbacks supplied
    /// by the owner rather than through properties of this class.
    /// </summary>
    private readonly IAttendanceService _attendanceService = attendanceService;
    private readonly Action<bool> _setBusy = setBusy;
    private readonly Action<string> _setError = setError;
    private readonly IErrorDialogService _errorDialogs = errorDialogs;
    private readonly AttendanceDialogsViewModel _dialogs = dialogs;
    private readonly INotificationService _notifications = notifications;

    /// <summary>
    /// Last summary received; it lets RefreshLocalized rebuild the stat cards in a new language
    /// without another service call.
    /// </summary>
    private AttendanceExceptionSummaryDto? _cachedSummary;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ExceptionsHeaderSubtitle))]
    private int _unresolvedExceptionsCount;

    /// <summary>
    /// Formatted with the current culture, so it is re-raised from RefreshLocalized as well as
    /// whenever the count changes.
    /// </summary>
    public string ExceptionsHeaderSubtitle =>
        string.Format(CultureInfo.CurrentCulture, AttendanceStrings.ExceptionsSubtitleFmt, UnresolvedExceptionsCount);

    public ObservableCollection<ExceptionStatCard> ExceptionStats { get; } = [];
    public ObservableCollection<ExceptionEntry> ExceptionEntries { get; } = [];

    [ObservableProperty] private string _exceptionsPaginationInfo = AttendanceStrings.ExceptionsPaginationEmpty;
    [ObservableProperty] private int _exceptionsCurrentPage = 1;
    [ObservableProperty] private int _exceptionsTotalPages = 1;

    public ObservableCollection<PageItem> ExceptionsPageItems { get; } = [];

    /// <summary>
    /// Neither flag is raised by ExceptionsCurrentPage itself; BuildExceptionsPageItems raises both
    /// after a successful load.
    /// </summary>
    public bool CanGoPrevExceptionsPage => ExceptionsCurrentPage > 1;
    public bool CanGoNextExceptionsPage => ExceptionsCurrentPage < ExceptionsTotalPages;

    [RelayCommand]
    private async Task ExceptionsGoToPage(int? page)
    {
        // Ignores null, out-of-range and same-page requests, so clicking the current page button
        // never triggers a reload.
        if (page.HasValue && page.Value >= 1 && page.Value <= ExceptionsTotalPages && page.Value != ExceptionsCurrentPage)
        {
            ExceptionsCurrentPage = page.Value;
            await LoadExceptionsAsync();
        }
    }

    private void BuildExceptionsPageItems()
    {
        ExceptionsPageItems.Clear();
        // One button per page from 1 to the total, with only the current page marked selected.
        for (var p = 1; p <= ExceptionsTotalPages; p++)
            ExceptionsPageItems.Add(new PageItem(p, p == ExceptionsCurrentPage));
        OnPropertyChanged(nameof(CanGoPrevExceptionsPage));
        OnPropertyChanged(nameof(CanGoNextExceptionsPage));
    }

    [RelayCommand]
    private async Task ExceptionsNextPageAsync()
    {
        // The page is changed before loading because LoadExceptionsAsync reads
        // ExceptionsCurrentPage to build its filter.
        if (ExceptionsCurrentPage < ExceptionsTotalPages)
        {
            ExceptionsCurrentPage++;
            await LoadExceptionsAsync();
        }
    }

    [RelayCommand]
    private async Task ExceptionsPrevPageAsync()
    {
        if (ExceptionsCurrentPage > 1)
        {
            ExceptionsCurrentPage--;
            await LoadExceptionsAsync();
        }
    }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasActiveExceptionsFilters))]
    private string _exceptionsSearchText = string.Empty;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasActiveExceptionsFilters))]
    private string _exceptionsSelectedDepartment = AttendanceStrings.AllDepartments;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasActiveExceptionsFilters))]
    private string _exceptionsSelectedType = AttendanceStrings.AllExceptionTypes;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasActiveExceptionsFilters))]
    private DateTime? _exceptionsFilterDate;

    /// <summary>
    /// True when any filter differs from its default; the department and type defaults are compared
    /// against the current localized "all" texts.
    /// </summary>
    public bool HasActiveExceptionsFilters =>
        !string.IsNullOrEmpty(ExceptionsSearchText)
        || ExceptionsSelectedDepartment != AttendanceStrings.AllDepartments
        || ExceptionsSelectedType != AttendanceStrings.AllExceptionTypes
        || ExceptionsFilterDate.HasValue;

    [ObservableProperty] private string? _detectResultMessage;
    [ObservableProperty] private bool _detectResultSuccess;
    [ObservableProperty] private bool _isDetecting;
    /// <summary>
    /// Defaults to the day the view model was created and is not advanced afterwards.
    /// </summary>
    [ObservableProperty] private DateTime _detectDate = DateTime.Today;

    [RelayCommand]
    private async Task ClearExceptionsFilters()
    {
        // While this flag is set, each filter change handler returns early, so the four resets
        // below cause one reload at the end instead of four.
        _isClearingExceptionsFilters = true;
        ExceptionsSearchText = string.Empty;
        ExceptionsSelectedDepartment = AttendanceStrings.AllDepartments;
        ExceptionsSelectedType = AttendanceStrings.AllExceptionTypes;
        ExceptionsFilterDate = null;
        _isClearingExceptionsFilters = false;
        // Paging resets after the flag is cleared; ExceptionsCurrentPage has no change handler, so
        // it triggers nothing itself.
        ExceptionsCurrentPage = 1;
        await LoadExceptionsAsync();
    }

    private List<DepartmentSelectDto>? _departmentSelectList;

    public void SyncDepartmentsFromMaster(IReadOnlyList<DepartmentSelectDto>? departments)
    {
        // The copied list is later searched by name in LoadExceptionsAsync to turn the selected
        // department text into an ID.
        _departmentSelectList = departments?.ToList();
        // The "all" entry is always re-added first, which RefreshLocalized relies on when it
        // relocalizes index 0.
        ExceptionsDepartments.Clear();
        ExceptionsDepartments.Add(AttendanceStrings.AllDepartments);
        if (_departmentSelectList is not null)
        {
            foreach (var d in _departmentSelectList)
                ExceptionsDepartments.Add(d.Name);
        }
    }

    /// <summary>
    /// Source for the pending debounced search; replaced on every keystroke so only the last one
    /// survives the delay.
    /// </summary>
    private CancellationTokenSource? _searchCts;
    private bool _isClearingExceptionsFilters;
    /// <summary>
    /// Incremented at the start of each load; a load whose number no longer matches has been
    /// superseded.
    /// </summary>
    private int _exceptionsLoadVersion;

    partial void OnExceptionsSearchTextChanged(string value)
    {
        if (_isClearingExceptionsFilters) return;
        // Cancelling the previous token makes its pending delay throw, so earlier keystrokes never
        // reach a reload.
        _searchCts?.Cancel();
        _searchCts?.Dispose();
        _searchCts = new CancellationTokenSource();
        _ = DebouncedSearchAsync(_searchCts.Token);
    }

    partial void OnExceptionsSelectedDepartmentChanged(string value)
    {
        if (_isClearingExceptionsFilters) return;
        ExceptionsCurrentPage = 1;
        _ = LoadExceptionsAsync();
    }

    partial void OnExceptionsSelectedTypeChanged(string value)
    {
        // Maps the localized text to a language-independent key before the clearing check, so a
        // cleared filter still resets the key to empty, which SelectedExceptionType maps to no
        // type filter.
        _selectedTypeKey = value == AttendanceStrings.TypeMissingOutPunch ? "MissingOutPunch"
            : value == AttendanceStrings.TypeMissingInPunch ? "MissingInPunch"
            : value == AttendanceStrings.TypeOverlappingLogs ? "OverlappingLogs"
            : value == AttendanceStrings.TypeDuplicateEntry ? "DuplicateEntry"
            : "";
        if (_isClearingExceptionsFilters) return;
        ExceptionsCurrentPage = 1;
        _ = LoadExceptionsAsync();
    }

    partial void OnExceptionsFilterDateChanged(DateTime? value)
    {
        if (_isClearingExceptionsFilters) return;
        ExceptionsCurrentPage = 1;
        _ = LoadExceptionsAsync();
    }

    private async Task DebouncedSearchAsync(CancellationToken ct)
    {
        // Waits 350 ms; if another keystroke cancels the token first, the delay throws and the
        // search is dropped.
        try { await Task.Delay(350, ct); }
        catch (OperationCanceledException) { return; }
        // Also covers a cancellation that arrives after the delay completed but before this check.
        if (ct.IsCancellationRequested) return;
        ExceptionsCurrentPage = 1;
        await LoadExceptionsAsync();
    }

    public ObservableCollection<string> ExceptionsDepartments { get; } = [AttendanceStrings.AllDepartments];
    public ObservableCollection<string> ExceptionTypes { get; } =
    [
        AttendanceStrings.AllExceptionTypes,
        AttendanceStrings.TypeMissingOutPunch,
        AttendanceStrings.TypeMissingInPunch,
        AttendanceStrings.TypeOverlappingLogs,
        AttendanceStrings.TypeDuplicateEntry
    ];

    /// <summary>
    /// Survives language changes, unlike the displayed type text, and is the single source for both
    /// the service filter and reselecting the type after relocalizing.
    /// </summary>
    private string _selectedTypeKey = "";

    private AttendanceExceptionType? SelectedExceptionType => _selectedTypeKey switch
    {
        "MissingOutPunch" => AttendanceExceptionType.MissingOutPunch,
        "MissingInPunch"  => AttendanceExceptionType.MissingInPunch,
        "OverlappingLogs" => AttendanceExceptionType.OverlappingLogs,
        "DuplicateEntry"  => AttendanceExceptionType.DuplicateEntry,
        _ => null
    };

    public async Task LoadExceptionsAsync()
    {
        // The version is captured before any await so each call can later tell whether a newer
        // call has started.
        var loadVersion = ++_exceptionsLoadVersion;
        _setBusy(true);
        try
        {
            var today = DateOnly.FromDateTime(DateTime.Today);
            // The summary always covers the first of the current month through today, e.g. on the
            // 17th it spans the 1st to the 17th, regardless of the list filters.
            var monthStart = new DateOnly(today.Year, today.Month, 1);

            Guid? deptId = null;
            // If the selected name is missing from the stored list, deptId stays null and no
            // department filter is sent; with duplicate names the first match wins.
            if (ExceptionsSelectedDepartment != AttendanceStrings.AllDepartments)
            {
                deptId = _departmentSelectList?
                    .FirstOrDefault(d => d.Name == ExceptionsSelectedDepartment)?.Id;
            }
            // The single picked date is used as both bounds below, so the list is limited to that
            // one day.
            var filterDate = ExceptionsFilterDate.HasValue ? DateOnly.FromDateTime(ExceptionsFilterDate.Value) : (DateOnly?)null;

            // Summary and list requests start together and are awaited jointly, so the page waits
            // for whichever is slower.
            var summaryTask = _attendanceService.GetExceptionSummaryAsync(monthStart, today);
            var filter = new AttendanceExceptionFilterDto(
                SearchTerm: string.IsNullOrWhiteSpace(ExceptionsSearchText) ? null : ExceptionsSearchText,
                EmployeeId: null,
                DepartmentId: deptId,
                DateFrom: filterDate,
                DateTo: filterDate,
                ExceptionType: SelectedExceptionType,
                Status: null,
                Page: ExceptionsCurrentPage,
                PageSize: AttendanceConstants.DefaultPageSize,
                SortBy: "Date",
                SortDescending: true);
            var listTask = _attendanceService.GetExceptionsAsync(filter);

            await Task.WhenAll(summaryTask, listTask);
            // A newer load has started since this one; its results take precedence.
            if (loadVersion != _exceptionsLoadVersion) return;

            var summary = await summaryTask;
            var result = await listTask;

            // Summary state is replaced before the list is rebuilt; a null summary leaves the stat
            // cards empty and the count at 0.
            _cachedSummary = summary;
            RebuildExceptionStats();

            UnresolvedExceptionsCount = _cachedSummary?.TotalExceptions ?? 0;

            // Rows are cleared even when the result is null; in that case pagination text, totals
            // and page buttons keep their previous values.
            ExceptionEntries.Clear();
            if (result != null)
            {
                ExceptionsTotalPages = PaginationFormatter.TotalPages(result.TotalCount, AttendanceConstants.DefaultPageSize);
                ExceptionsPaginationInfo = PaginationFormatter.FormatExceptionRange(
                    ExceptionsCurrentPage, AttendanceConstants.DefaultPageSize, result.TotalCount);
                BuildExceptionsPageItems();

                if (result.Items is not null)
                {
                    foreach (var item in result.Items)
                    {
                        // The six formatted detail values are passed positionally as the last six
                        // constructor arguments, so their order must match ExceptionEntry.
                        var details = AttendanceExceptionFormatting.FormatDetails(item);
                        var (typeColor, typeTextColor) = AttendanceExceptionFormatting.GetColors(item.ExceptionType);
                        ExceptionEntries.Add(new ExceptionEntry(
                            item.Id,
                            item.EmployeeId,
                            item.Date,
                            item.ExceptionType,
                            null,
                            item.EmployeeName,
                            item.DepartmentName ?? "—",
                            AttendanceUiFormatter.GetInitials(item.EmployeeName),
                            AttendanceUiFormatter.FormatDate(item.Date),
                            item.Date.ToString("dddd", CultureInfo.CurrentCulture),
                            LocalizeExceptionType(item.ExceptionType),
                            typeColor,
                            typeTextColor,
                            details.Item1,
                            details.Item2,
                            details.Item3,
                            details.Item4,
                            details.Item5,
                            details.Item6));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Errors from a superseded load are dropped so they do not overwrite the state of the
            // newer load.
            if (loadVersion != _exceptionsLoadVersion) return;
            _setError(ex.Message);
            _errorDialogs.ShowError(AttendanceStrings.ExceptionsTitle, ex.Message);
        }
        finally
        {
            // Only the newest load clears the busy flag; an older load finishing early leaves the
            // indicator on for the one still running.
            if (loadVersion == _exceptionsLoadVersion) _setBusy(false);
        }
    }

    private void RebuildExceptionStats()
    {
        ExceptionStats.Clear();
        if (_cachedSummary is null) return;

        var s = _cachedSummary;
        // Non-negative changes get an explicit plus sign while negative ones already carry a
        // minus: 3 gives "+3", 0 gives "+0" and -2 gives "-2".
        var changeText = s.TotalExceptionsChangeFromYesterday >= 0
            ? $"+{s.TotalExceptionsChangeFromYesterday} {AttendanceStrings.FromYesterday}"
            : $"{s.TotalExceptionsChangeFromYesterday} {AttendanceStrings.FromYesterday}";
        // Only a positive change uses the first colour; zero and decreases share the second.
        var changeColor = s.TotalExceptionsChangeFromYesterday > 0 ? "#EF4444" : "#22C55E";

        ExceptionStats.Add(new ExceptionStatCard(
            Title: AttendanceStrings.TotalExceptions, Value: s.TotalExceptions.ToString(),
            ValueColor: "#0F172A", Subtitle: changeText, SubtitleColor: changeColor));
        ExceptionStats.Add(new ExceptionStatCard(
            Title: AttendanceStrings.MissingOutPunch, Value: s.MissingOutPunchCount.ToString(),
            ValueColor: "#0D4EBC", Subtitle: $"{s.MissingOutPunchPercentage:F0}% {AttendanceStrings.OfTotal}", SubtitleColor: "#94A3B8"));
        ExceptionStats.Add(new ExceptionStatCard(
            Title: AttendanceStrings.Conflicts, Value: s.ConflictCount.ToString(),
            ValueColor: "#DC2626", Subtitle: AttendanceStrings.OverlapsDuplicates, SubtitleColor: "#94A3B8"));
        // Hours are shown with one decimal, e.g. 2.46 renders as "2.5h"; the missing-out
        // percentage above has none, so 37.6 renders as "38%".
        ExceptionStats.Add(new ExceptionStatCard(
            Title: AttendanceStrings.AvgResolutionTime, Value: $"{s.AverageResolutionTimeHours:F1}h",
            ValueColor: "#0F172A", Subtitle: AttendanceStrings.ResolutionPerformance, SubtitleColor: "#22C55E"));
    }

    public void RefreshLocalized()
    {
        RebuildExceptionStats();
        OnPropertyChanged(nameof(ExceptionsHeaderSubtitle));

        // The list is rebuilt in the new language before the selection is reassigned, so the
        // reassigned text matches an item in it.
        ExceptionTypes.Clear();
        ExceptionTypes.Add(AttendanceStrings.AllExceptionTypes);
        ExceptionTypes.Add(AttendanceStrings.TypeMissingOutPunch);
        ExceptionTypes.Add(AttendanceStrings.TypeMissingInPunch);
        ExceptionTypes.Add(AttendanceStrings.TypeOverlappingLogs);
        ExceptionTypes.Add(AttendanceStrings.TypeDuplicateEntry);

        // Reselects by language-independent key; if the new text differs from the old, the type
        // change handler runs, resetting to page 1 and reloading.
        ExceptionsSelectedType = _selectedTypeKey switch
        {
            "MissingOutPunch" => AttendanceStrings.TypeMissingOutPunch,
            "MissingInPunch" => AttendanceStrings.TypeMissingInPunch,
            "OverlappingLogs" => AttendanceStrings.TypeOverlappingLogs,
            "DuplicateEntry" => AttendanceStrings.TypeDuplicateEntry,
            _ => AttendanceStrings.AllExceptionTypes,
        };

        if (ExceptionsDepartments.Count > 0)
        {
            // Compared before index 0 is overwritten, because afterwards the old "all" text can no
            // longer be recognised.
            var wasAll = ExceptionsSelectedDepartment == ExceptionsDepartments[0];
            ExceptionsDepartments[0] = AttendanceStrings.AllDepartments;
            if (wasAll) ExceptionsSelectedDepartment = AttendanceStrings.AllDepartments;
        }

        // Rows are re-created with the record's with expression, replacing only the localized
        // fields; the raw date and type are kept as the source for later relocalizing.
        for (var i = 0; i < ExceptionEntries.Count; i++)
        {
            var e = ExceptionEntries[i];
            ExceptionEntries[i] = e with
            {
                Date = AttendanceUiFormatter.FormatDate(e.RawDate),
                DayOfWeek = e.RawDate.ToString("dddd", CultureInfo.CurrentCulture),
                ExceptionType = LocalizeExceptionType(e.RawExceptionType),
            };
        }
    }

    /// <summary>
    /// Unknown enum values fall back to their plain enum name instead of failing.
    /// </summary>
    private static string LocalizeExceptionType(AttendanceExceptionType type) => type switch
    {
        AttendanceExceptionType.MissingOutPunch => AttendanceStrings.TypeMissingOutPunch,
        AttendanceExceptionType.MissingInPunch => AttendanceStrings.TypeMissingInPunch,
        AttendanceExceptionType.OverlappingLogs => AttendanceStrings.TypeOverlappingLogs,
        AttendanceExceptionType.DuplicateEntry => AttendanceStrings.TypeDuplicateEntry,
        _ => type.ToString(),
    };

    [RelayCommand]
    private async Task DetectMissingPunchesAsync()
    {
        IsDetecting = true;
        DetectResultMessage = null;
        try
        {
            // DetectDate carries no time significance; only its calendar date is sent.
            var date = DateOnly.FromDateTime(DetectDate);
            var count = await _attendanceService.DetectMissingPunchesAsync(date);
            // A null count is treated as a failed request, while zero is a successful run that
            // found nothing new.
            if (count == null)
            {
                DetectResultSuccess = false;
                DetectResultMessage = AttendanceStrings.RequestFailed;
            }
            else if (count == 0)
            {
                DetectResultSuccess = true;
                // Uses the application resource if present and a string; otherwise the English
                // fallback is shown.
                DetectResultMessage = System.Windows.Application.Current.Resources["Att_NoMissingPunches"] as string ?? "No new missing punch exceptions found";
            }
            else
            {
                DetectResultSuccess = true;
                var msg = System.Windows.Application.Current.Resources["Att_DetectedCount"] as string ?? "Missing punch exceptions detected";
                // The count is prefixed to the message, e.g. 4 yields "4 Missing punch exceptions
                // detected" with the fallback text.
                DetectResultMessage = $"{count} {msg}";
            }
            // Reloads after any successful detection, including zero, so the list and summary
            // reflect the server state.
            await LoadExceptionsAsync();
        }
        catch (Exception ex)
        {
            DetectResultSuccess = false;
            DetectResultMessage = ex.Message;
            _errorDialogs.ShowError(AttendanceStrings.ExceptionsTitle, ex.Message);
        }
        finally { IsDetecting = false; }
    }

    [RelayCommand]
    private void OpenAddMissingTime(ExceptionEntry entry)
    {
        if (entry == null) return;
        _dialogs.OpenAddMissingTime(entry);
    }

    [RelayCommand]
    private async Task ApproveExceptionAsync(ExceptionEntry entry)
    {
        if (entry == null) return;
        try
        {
            // Approval sends Resolved status with a fixed note; the same ID goes both in the DTO
            // and as the call argument.
            var dto = new ResolveAttendanceExceptionDto(entry.Id, AttendanceExceptionStatus.Resolved, "Approved by user");
            await _attendanceService.ResolveExceptionAsync(entry.Id, dto);

            _notifications.ShowSuccess(AttendanceStrings.ExceptionsTitle, "Exception approved successfully.");
            await LoadExceptionsAsync();
        }
        catch (ApiException ex)
        {
            _errorDialogs.ShowError(AttendanceStrings.ExceptionsTitle, string.IsNullOrWhiteSpace(ex.Message) ? AttendanceStrings.RequestFailed : ex.Message);
        }
    }

    [RelayCommand]
    private async Task DismissExceptionAsync(ExceptionEntry entry)
    {
        if (entry == null) return;
        try
        {
            // Dismissal sends Dismissed status and then reloads, without a success notification.
            var dto = new ResolveAttendanceExceptionDto(entry.Id, AttendanceExceptionStatus.Dismissed, "Dismissed by user");
            await _attendanceService.ResolveExceptionAsync(entry.Id, dto);
            await LoadExceptionsAsync();
        }
        catch (ApiException ex)
        {
            _errorDialogs.ShowError(AttendanceStrings.ExceptionsTitle, string.IsNullOrWhiteSpace(ex.Message) ? AttendanceStrings.RequestFailed : ex.Message);
        }
    }
}
