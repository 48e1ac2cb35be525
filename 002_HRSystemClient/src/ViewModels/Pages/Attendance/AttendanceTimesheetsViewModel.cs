/*
 * Loads one page of employee timesheets and the matching period summary for a week, month or
 * month-to-date range, and exposes them as bindable stat cards, rows and page buttons. Filter and
 * page changes all funnel into LoadTimesheetsAsync, with search text debounced and the other
 * filters reloading at once. Each load takes a version number, so only the newest one fills the
 * collections and clears the busy flags. Status changes, detail review and generation go through
 * the timesheet service or the attached dialogs view model, and AttachDialogs must be called
 * before any dialog can open.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Client.Services;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages.Attendance
{
    public partial class AttendanceTimesheetsViewModel(
        ITimesheetService timesheetService,
        IErrorDialogService errorDialogs,
        INotificationService notifications,
        Action<bool> setBusy,
        Action<string> setError) : ObservableObject
    {
        private readonly ITimesheetService _timesheetService = timesheetService;
        private readonly Action<bool> _setBusy = setBusy;
        private readonly Action<string> _setError = setError;
        private readonly IErrorDialogService _errorDialogs = errorDialogs;
        private readonly INotificationService _notifications = notifications;
        /// <summary>
        /// Private copy of the master department list, used to turn the selected department name
        /// back into its Id when filtering.
        /// </summary>
        private List<DepartmentSelectDto>? _departmentSelectList;
        /// <summary>
        /// Stays null until AttachDialogs runs; until then the dialog-opening commands do nothing.
        /// </summary>
        private AttendanceDialogsViewModel? _dialogs;
        /// <summary>
        /// Token for the pending debounced search; replaced on every search keystroke.
        /// </summary>
        private CancellationTokenSource? _searchCts;
        /// <summary>
        /// Incremented by every load, so a load can tell whether a newer one has started after it.
        /// </summary>
        private int _timesheetsLoadVersion;

        public void AttachDialogs(AttendanceDialogsViewModel dialogs) => _dialogs = dialogs;

        /// <summary>
        /// True when any of search text, department, range index or type index differs from its
        /// default.
        /// </summary>
        public bool HasActiveTimesheetsFilters
            => !string.IsNullOrEmpty(TsSearchText)
               || TsSelectedDept != AttendanceStrings.AllDepartments
               || TsSelectedRangeIndex != 0
               || TsSelectedTypeIndex != 0;

        /// <summary>
        /// Resets every filter and reloads once from page 1.
        /// </summary>
        [RelayCommand] private async Task ClearTimesheetsFilters()
        {
            // While this flag is set, the change handlers return early, so the four assignments
            // below do not each start their own load or debounce.
            _isClearingFilters = true;
            TsSearchText = string.Empty;
            TsSelectedDept = AttendanceStrings.AllDepartments;
            TsSelectedRangeIndex = 0;
            TsSelectedTypeIndex = 0;
            TsSelectedType = AttendanceStrings.EmploymentTypePlaceholder;
            _isClearingFilters = false;
            // The flag is already cleared here, but this property has no change handler, so the
            // single reload comes from the explicit call below.
            TsCurrentPage = 1;
            await LoadTimesheetsAsync();
        }

        /// <summary>
        /// Waits 350 ms after the last keystroke and only then reloads from page 1; a newer
        /// keystroke cancels the delay, and the resulting OperationCanceledException is swallowed.
        /// </summary>
        private async Task DebouncedSearchAsync(CancellationToken ct)
        {
            try
            {
                await Task.Delay(350, ct);
                if (ct.IsCancellationRequested) return;
                TsCurrentPage = 1;
                await LoadTimesheetsAsync();
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Set only inside ClearTimesheetsFilters.
        /// </summary>
        private bool _isClearingFilters;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasActiveTimesheetsFilters))]
        private string _tsSearchText = string.Empty;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasActiveTimesheetsFilters))]
        private string _tsSelectedDept = AttendanceStrings.AllDepartments;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasActiveTimesheetsFilters))]
        private string _tsSelectedType = AttendanceStrings.EmploymentTypePlaceholder;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasActiveTimesheetsFilters))]
        private int _tsSelectedRangeIndex;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasActiveTimesheetsFilters))]
        private int _tsSelectedTypeIndex;

        [ObservableProperty]
        private bool _isTimesheetsBusy;

        /// <summary>
        /// One item per page number, rebuilt by BuildTsPageItems after each successful list load.
        /// </summary>
        public ObservableCollection<PageItem> TsPageItems { get; } = [];
        [ObservableProperty] private string _tsPaginationInfo = AttendanceStrings.TimesheetsPaginationEmpty;
        [ObservableProperty] private int _tsCurrentPage = 1;
        [ObservableProperty] private int _tsTotalPages = 1;

        public ObservableCollection<TimesheetStatCard> TimesheetStats { get; } = [];
        public ObservableCollection<TimesheetEntry> TimesheetEntries { get; } = [];
        /// <summary>
        /// Starts with only the localized "all departments" entry; SyncDepartmentsFromMaster adds
        /// the real names after it.
        /// </summary>
        public ObservableCollection<string> Departments { get; } = [AttendanceStrings.AllDepartments];

        /// <summary>
        /// Rebuilds the department names with the "all" entry always first; a null list leaves just
        /// that entry.
        /// </summary>
        public void SyncDepartmentsFromMaster(IReadOnlyList<DepartmentSelectDto>? departments)
        {
            // Copies the caller's list so later changes to it do not affect name-to-Id lookups.
            _departmentSelectList = departments is not null ? [.. departments] : null;
            Departments.Clear();
            Departments.Add(AttendanceStrings.AllDepartments);
            if (_departmentSelectList is not null)
            {
                foreach (var d in _departmentSelectList)
                    Departments.Add(d.Name);
            }
        }

        /// <summary>
        /// Re-applies localized text to the existing cards and the "all" entry without reloading
        /// data.
        /// </summary>
        public void RefreshLocalized()
        {
            // Only touches the cards when the full set of four built by LoadTimesheetsAsync is
            // present.
            if (TimesheetStats.Count == 4)
            {
                TimesheetStats[0] = TimesheetStats[0] with { Title = AttendanceStrings.TotalWorkHours };
                TimesheetStats[1] = TimesheetStats[1] with { Title = AttendanceStrings.TotalOvertime };
                // The absence value holds a count plus a unit word; the count is kept and the unit
                // is re-localized. For example "5 days" gives "5", and an empty value falls back
                // to "0".
                var absenceCount = TimesheetStats[2].Value.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "0";
                TimesheetStats[2] = TimesheetStats[2] with { Title = AttendanceStrings.TotalAbsences, Value = absenceCount + " " + AttendanceStrings.DaysUnit };
                TimesheetStats[3] = TimesheetStats[3] with { Title = AttendanceStrings.PendingApprovals };
            }
            if (Departments.Count > 0)
            {
                // Preserve selection if it was the "all" item
                var wasAll = TsSelectedDept == Departments[0];
                // wasAll is read before this replacement because after it the old localized text
                // no longer matches Departments[0].
                Departments[0] = AttendanceStrings.AllDepartments;
                if (wasAll) TsSelectedDept = AttendanceStrings.AllDepartments;
            }
        }

        [RelayCommand]
        private async Task TsNextPageAsync()
        {
            // Already on the last page, so nothing loads.
            if (TsCurrentPage >= TsTotalPages)
                return;

            TsCurrentPage++;
            await LoadTimesheetsAsync();
        }

        [RelayCommand]
        private async Task TsPrevPageAsync()
        {
            if (TsCurrentPage <= 1)
                return;

            TsCurrentPage--;
            await LoadTimesheetsAsync();
        }

        [RelayCommand]
        private async Task TsGoToPage(int? page)
        {
            // A null page fails the pattern; the page must also lie within 1..TsTotalPages and
            // differ from the current page, so clicking the current page does not reload.
            if (page is >= 1 and var p && p <= TsTotalPages && p != TsCurrentPage)
            {
                TsCurrentPage = p;
                await LoadTimesheetsAsync();
            }
        }

        /// <summary>
        /// Builds page buttons 1..TsTotalPages and marks the current one.
        /// </summary>
        private void BuildTsPageItems()
        {
            TsPageItems.Clear();
            for (var i = 1; i <= TsTotalPages; i++)
                TsPageItems.Add(new PageItem(i, i == TsCurrentPage));
            // CanGoPrevTsPage and CanGoNextTsPage are computed and TsCurrentPage does not notify
            // for them, so they are raised here.
            OnPropertyChanged(nameof(CanGoPrevTsPage));
            OnPropertyChanged(nameof(CanGoNextTsPage));
        }

        public bool CanGoPrevTsPage => TsCurrentPage > 1;
        public bool CanGoNextTsPage => TsCurrentPage < TsTotalPages;

        partial void OnTsSearchTextChanged(string value)
        {
            if (_isClearingFilters) return;
            // Cancels the previous pending debounce so only the last keystroke within 350 ms
            // triggers a load.
            _searchCts?.Cancel();
            _searchCts?.Dispose();
            _searchCts = new CancellationTokenSource();
            _ = DebouncedSearchAsync(_searchCts.Token);
        }

        /// <summary>
        /// A department change skips the debounce and reloads from page 1 right away.
        /// </summary>
        partial void OnTsSelectedDeptChanged(string value)
        {
            if (_isClearingFilters) return;
            TsCurrentPage = 1;
            _ = LoadTimesheetsAsync();
        }

        partial void OnTsSelectedRangeIndexChanged(int value)
        {
            if (_isClearingFilters) return;
            TsCurrentPage = 1;
            _ = LoadTimesheetsAsync();
        }

        /// <summary>
        /// Re-queries GenerateTimesheets' CanExecute so generation is disabled while a load is
        /// running.
        /// </summary>
        partial void OnIsTimesheetsBusyChanged(bool value) => GenerateTimesheetsCommand.NotifyCanExecuteChanged();

        /// <summary>
        /// Turns the range index into an inclusive date span: 1 gives this week to today, 2 gives
        /// the whole current month, and any other index gives month to date.
        /// </summary>
        public void GetSelectedTimesheetPeriod(out DateOnly periodStart, out DateOnly periodEnd)
        {
            var today = DateTime.Today;
            switch (TsSelectedRangeIndex)
            {
                case 1:
                    {
                        var first = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
                        // Counts days back to the culture's first weekday. With Monday first and
                        // today Sunday, 0 - 1 = -1 becomes 6, so the week starts six days earlier.
                        var diff = (int)today.DayOfWeek - (int)first;
                        if (diff < 0) diff += 7;
                        var start = today.AddDays(-diff);
                        periodStart = DateOnly.FromDateTime(start);
                        periodEnd = DateOnly.FromDateTime(today);
                        break;
                    }
                case 2:
                    {
                        var start = new DateTime(today.Year, today.Month, 1);
                        periodStart = DateOnly.FromDateTime(start);
                        // For example, today 15 March gives 1 March plus one month, 1 April, minus
                        // one day, so the period ends on 31 March.
                        periodEnd = periodStart.AddMonths(1).AddDays(-1);
                        break;
                    }
                default:
                    {
                        var start = new DateTime(today.Year, today.Month, 1);
                        periodStart = DateOnly.FromDateTime(start);
                        periodEnd = DateOnly.FromDateTime(today);
                        break;
                    }
            }
        }

        private bool CanGenerateTimesheets() => !IsTimesheetsBusy;

        /// <summary>
        /// Disabled while IsTimesheetsBusy is true; it opens the confirmation dialog with the same
        /// period the list shows.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanGenerateTimesheets))]
        private void GenerateTimesheets()
        {
            if (_dialogs is null) return;
            GetSelectedTimesheetPeriod(out var start, out var end);
            _dialogs.OpenConfirmGenerateTimesheetsDialog(start, end);
        }

        [RelayCommand]
        private async Task ReviewTimesheetDataAsync(Guid timesheetId)
        {
            // An empty Id is ignored without touching the busy indicator.
            if (timesheetId == Guid.Empty)
                return;

            _setBusy(true);

            try
            {
                var details = await _timesheetService.GetTimesheetByIdAsync(timesheetId);
                if (details is null)
                {
                    _errorDialogs.ShowError(AttendanceStrings.TimesheetsTitle, AttendanceStrings.RequestFailed);
                    return;
                }

                _dialogs?.OpenTimesheetDetailsDialog(details);
            }
            catch (ApiException ex)
            {
                // The exception message is recorded through the error callback and also shown in
                // the dialog; a blank API message falls back to the generic request-failed text.
                _setError(ex.Message);
                _errorDialogs.ShowError(AttendanceStrings.TimesheetsTitle,
                    string.IsNullOrWhiteSpace(ex.Message) ? AttendanceStrings.RequestFailed : ex.Message);
            }
            catch (Exception ex)
            {
                _setError(ex.Message);
                _errorDialogs.ShowError(AttendanceStrings.TimesheetsTitle, ex.Message);
            }
            finally
            {
                _setBusy(false);
            }
        }

        /// <summary>
        /// Submit and approve pass no rejection reason; a rejection is started through
        /// OpenRejectTimesheet instead.
        /// </summary>
        [RelayCommand] private async Task SubmitTimesheetAsync(Guid timesheetId)
            => await UpdateTimesheetStatusCoreAsync(timesheetId, TimesheetStatus.Submitted, null);

        [RelayCommand] private async Task ApproveTimesheetAsync(Guid timesheetId)
            => await UpdateTimesheetStatusCoreAsync(timesheetId, TimesheetStatus.Approved, null);

        [RelayCommand]
        private void OpenRejectTimesheet(Guid timesheetId)
        {
            // Does nothing for an empty Id or when no dialogs view model is attached.
            if (timesheetId == Guid.Empty || _dialogs is null) return;
            _dialogs.OpenRejectTimesheetDialog(timesheetId);
        }
        /// <summary>
        /// Sends the new status to the service and, on success, reloads the current page so row
        /// statuses and button states match the server. A null result counts as failure.
        /// </summary>
        private async Task UpdateTimesheetStatusCoreAsync(Guid timesheetId, TimesheetStatus newStatus, string? rejectionReason)
        {
            if (timesheetId == Guid.Empty)
                return;

            _setBusy(true);

            try
            {
                var dto = new UpdateTimesheetStatusDto(timesheetId, newStatus, rejectionReason);
                var result = await _timesheetService.UpdateTimesheetStatusAsync(timesheetId, dto);
                if (result is null)
                {
                    _errorDialogs.ShowError(AttendanceStrings.TimesheetsTitle, AttendanceStrings.RequestFailed);
                    return;
                }

                // Only approval shows a success notification; submission just reloads.
                if (newStatus == TimesheetStatus.Approved)
                {
                    _notifications.ShowSuccess(
                        AttendanceStrings.TimesheetsTitle,
                        "Timesheet approved successfully.");
                }

                await LoadTimesheetsAsync();
            }
            catch (ApiException ex)
            {
                _setError(ex.Message);
                _errorDialogs.ShowError(AttendanceStrings.TimesheetsTitle,
                    string.IsNullOrWhiteSpace(ex.Message) ? AttendanceStrings.RequestFailed : ex.Message);
            }
            catch (Exception ex)
            {
                _setError(ex.Message);
                _errorDialogs.ShowError(AttendanceStrings.TimesheetsTitle, ex.Message);
            }
            finally
            {
                _setBusy(false);
            }
        }

        /// <summary>
        /// Concurrent calls are allowed; the version check decides which call writes the results.
        /// </summary>
        public async Task LoadTimesheetsAsync()
        {
            // IsTimesheetsBusy controls this page's commands. _setBusy drives the shared busy
            // indicator. Both are reset in finally, including on error, by the newest load.
            var loadVersion = ++_timesheetsLoadVersion;
            // Set before any await, so the generate command is disabled for the whole request.
            IsTimesheetsBusy = true;
            _setBusy(true);
            try
            {
                GetSelectedTimesheetPeriod(out var start, out var end);
                // A department name not found in the master list leaves deptId null, so no
                // department filter is sent; with duplicate names the first match wins.
                Guid? deptId = null;
                if (TsSelectedDept != AttendanceStrings.AllDepartments)
                    deptId = _departmentSelectList?.FirstOrDefault(d => d.Name == TsSelectedDept)?.Id;

                // The summary and the page are requested together and awaited as one, so the page
                // does not wait on them one after the other.
                var summaryTask = _timesheetService.GetSummaryAsync(start, end);
                var listTask = _timesheetService.GetTimesheetsAsync(new TimesheetFilterDto(
                    string.IsNullOrWhiteSpace(TsSearchText) ? null : TsSearchText,
                    null, deptId, start, end, null, TsCurrentPage, PageSize: AttendanceConstants.DefaultPageSize, SortBy: "EmployeeName"));

                await Task.WhenAll(summaryTask, listTask);
                // A newer load has started since this one; its results take precedence.
                if (loadVersion != _timesheetsLoadVersion) return;

                // Both tasks have already completed, so these awaits only unwrap their results.
                var summary = await summaryTask;
                var paged = await listTask;

                // The cards are cleared even when summary is null, so a missing summary shows no
                // stat cards.
                TimesheetStats.Clear();
                if (summary is not null)
                {
                    TimesheetStats.Add(new TimesheetStatCard(
                        AttendanceStrings.TotalWorkHours,
                        $"{summary.TotalWorkHours:N0}h", "M11.99 2C6.47 2 2 6.48 2 12s4.47 10 9.99 10C17.52 22 22 17.52 22 12S17.52 2 11.99 2zM12 20c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8zm.5-13H11v6l5.25 3.15.75-1.23-4.5-2.67V7z", "#DCFCE7", "#22C55E"));
                    TimesheetStats.Add(new TimesheetStatCard(
                        AttendanceStrings.TotalOvertime,
                        $"{summary.TotalOvertimeHours:N0}h", "M15 1H9v2h6V1zm-4 13h2V8h-2v6zm8.03-6.61l1.42-1.42c-.43-.51-.9-.99-1.41-1.41l-1.42 1.42C16.07 4.74 14.12 4 12 4c-4.97 0-9 4.03-9 9s4.02 9 9 9 9-4.03 9-9c0-2.12-.74-4.07-1.97-5.61zM12 20c-3.87 0-7-3.13-7-7s3.13-7 7-7 7 3.13 7 7-3.13 7-7 7z", "#FFEDD5", "#EC5B13"));
                    TimesheetStats.Add(new TimesheetStatCard(
                        AttendanceStrings.TotalAbsences,
                        $"{summary.MissedAttendanceDays} {AttendanceStrings.DaysUnit}", "M20 3h-1V1h-2v2H7V1H5v2H4c-1.1 0-2 .9-2 2v16c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 18H4V8h16v13z", "#FEE2E2", "#DC2626"));
                    TimesheetStats.Add(new TimesheetStatCard(
                        AttendanceStrings.PendingApprovals,
                        summary.PendingApprovalCount.ToString(), "M19 3h-4.18C14.4 1.84 13.3 1 12 1c-1.3 0-2.4.84-2.82 2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-7 0c.55 0 1 .45 1 1s-.45 1-1 1-1-.45-1-1 .45-1 1-1zm2 14H7v-2h7v2zm3-4H7v-2h10v2zm0-4H7V7h10v2z", "#FEF3C7", "#D97706"));
                }

                // Rows are replaced completely; when paged is null the list stays empty and the
                // page count and info keep their previous values.
                TimesheetEntries.Clear();
                if (paged is not null)
                {
                    // The page size is the same here, in the next line and in the filter above, so
                    // the page count matches the rows.
                    TsTotalPages = PaginationFormatter.TotalPages(paged.TotalCount, AttendanceConstants.DefaultPageSize);
                    TsPaginationInfo = PaginationFormatter.FormatEmployeeRange(TsCurrentPage, AttendanceConstants.DefaultPageSize, paged.TotalCount);
                    BuildTsPageItems();

                    if (paged.Items is not null)
                    {
                        foreach (var item in paged.Items)
                        {
                            // Zero overtime gets a separate color, and only positive overtime gets
                            // a "+" prefix, for example 1.5 shows as "+1.5h".
                            var overtimeColor = item.OvertimeHours > 0 ? "#16A34A" : "#94A3B8";
                            var st = item.Status;
                            // Draft and Rejected rows can be submitted, Draft and Submitted rows
                            // can be decided, and only Submitted rows show approve and reject.
                            var canSubmit = st is TimesheetStatus.Draft or TimesheetStatus.Rejected;
                            var canDecide = st is TimesheetStatus.Draft or TimesheetStatus.Submitted;
                            var showApproveReject = st == TimesheetStatus.Submitted;
                            TimesheetEntries.Add(new TimesheetEntry(
                                item.Id,
                                item.EmployeeName,
                                item.PositionTitle ?? "—",
                                AttendanceUiFormatter.GetInitials(item.EmployeeName),
                                $"{item.TotalWorkHours:N0}h",
                                $"{item.LateHours:N1}h",
                                $"{(item.OvertimeHours > 0 ? "+" : "")}{item.OvertimeHours:N1}h",
                                overtimeColor,
                                item.PresentDays,
                                item.AbsentDays,
                                item.StatusName,
                                item.Status,
                                canSubmit,
                                canDecide,
                                showApproveReject));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error from a superseded load is dropped, so it does not cover the newer
                // load's results.
                if (loadVersion != _timesheetsLoadVersion) return;
                _setError(ex.Message);
                _errorDialogs.ShowError(AttendanceStrings.TimesheetsTitle, ex.Message);
            }
            finally
            {
                // Only the newest load clears the busy flags, so an older load finishing early
                // cannot hide the indicator while the newer one is still running.
                if (loadVersion == _timesheetsLoadVersion)
                {
                    IsTimesheetsBusy = false;
                    _setBusy(false);
                }
            }
        }
    }
}
