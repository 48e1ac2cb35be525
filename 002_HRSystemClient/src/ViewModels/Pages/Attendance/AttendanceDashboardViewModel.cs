/*
 * Loads the attendance dashboard for one optional day and exposes it as bindable collections: four
 * summary cards, a bar per weekday and the five newest log rows. The owning page supplies the
 * service, a dialog service and callbacks for its busy flag, error text and "view all logs"
 * navigation. LoadDashboardAsync rebuilds the cards and bars, then calls LoadRecentLogsAsync. The
 * quarter switch reloads the whole dashboard, while ClearFilters only resets the fields.
 * RefreshLocalized relabels existing cards and the department sentinel after a language change,
 * without calling the service.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Client.Services;

namespace HRSystem.Client.ViewModels.Pages.Attendance;

public partial class AttendanceDashboardViewModel : ObservableObject
{
    private readonly IAttendanceService _attendanceService;
    /// <summary>
    /// Raised true at the start of LoadDashboardAsync and false in its finally, so an early return
    /// or an exception still clears the owner's busy state.
    /// </summary>
    private readonly Action<bool> _setBusy;
    /// <summary>
    /// Receives null at the start of each dashboard load to clear old text, and a short message
    /// when the load fails.
    /// </summary>
    private readonly Action<string?> _setError;
    private readonly IErrorDialogService _errorDialogs;
    private readonly Action _onViewAllLogs;

    /// <summary>
    /// Starts as today in invariant month-first form, the same text ClearFilters restores and
    /// LoadDashboardAsync parses.
    /// </summary>
    [ObservableProperty] private string _filterDate = DateTime.Today.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
    /// <summary>
    /// The "all" label is also kept at index 0 of Departments, which RefreshLocalized relies on to
    /// spot the default choice.
    /// </summary>
    [ObservableProperty] private string _selectedDepartment = AttendanceStrings.AllDepartments;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsQ1Selected), nameof(IsQ2Selected), nameof(IsQ3Selected), nameof(IsQ4Selected))]
    private int _selectedQuarter = (DateTime.Today.Month - 1) / 3 + 1;

    public ObservableCollection<AttendanceStatCard> StatCards { get; } = new();
    public ObservableCollection<AttendanceBarEntry> BarEntries { get; } = new();
    public ObservableCollection<AttendanceLogItem> RecentLogs { get; } = new();
    /// <summary>
    /// Begins with only the "all" entry; SyncDepartmentsFromMaster rebuilds the list around it.
    /// </summary>
    public ObservableCollection<string> Departments { get; } =
        new() { AttendanceStrings.AllDepartments };

    public AttendanceDashboardViewModel(
        IAttendanceService attendanceService,
        IErrorDialogService errorDialogs,
        Action<bool> setBusy,
        Action<string?> setError,
        Action onViewAllLogs)
    {
        _attendanceService = attendanceService;
        _errorDialogs = errorDialogs;
        _setBusy = setBusy;
        _setError = setError;
        _onViewAllLogs = onViewAllLogs;
    }

    [RelayCommand]
    private void ViewAllLogs() => _onViewAllLogs();

    [RelayCommand]
    private void ViewEmployeeAttendance(AttendanceLogItem item)
    {
        // The message carries only the employee's id; the broadcast goes to any recipients
        // registered on the default messenger, and the weak references do not keep them alive.
        WeakReferenceMessenger.Default.Send(new NavigateToEmployeeAttendanceMessage(item.EmployeeGuid));
    }

    /// <summary>
    /// One flag per quarter so the view can bind four toggle buttons, of which exactly one is true
    /// for a quarter from 1 to 4.
    /// </summary>
    public bool IsQ1Selected => SelectedQuarter == 1;
    public bool IsQ2Selected => SelectedQuarter == 2;
    public bool IsQ3Selected => SelectedQuarter == 3;
    public bool IsQ4Selected => SelectedQuarter == 4;

    [RelayCommand]
    private async Task SwitchQuarterAsync(object? param)
    {
        // The parameter is read through ToString, so a string "3" from markup and a boxed int both
        // work; null, text that is not a number, or a value outside 1-4 leaves the quarter
        // unchanged and skips the reload.
        if (param == null || !int.TryParse(param.ToString(), out var q) || q is < 1 or > 4)
            return;
        SelectedQuarter = q;
        await LoadDashboardAsync();
    }

    public void SyncDepartmentsFromMaster(IReadOnlyList<DepartmentSelectDto> departments)
    {
        // The list is cleared and the sentinel re-added before the null check, so a null argument
        // leaves only "all". Names are added in the given order, duplicates included.
        Departments.Clear();
        Departments.Add(AttendanceStrings.AllDepartments);
        if (departments is null) return;
        foreach (var d in departments)
            Departments.Add(d.Name);
    }

    public void RefreshLocalized()
    {
        // Only acts once a load has built all four cards. The indices follow the order
        // LoadDashboardAsync adds them, and each card is replaced with a copy rather than edited,
        // so the collection raises a replace the view picks up.
        if (StatCards.Count == 4)
        {
            StatCards[0] = StatCards[0] with { Title = AttendanceStrings.TotalEmployees };
            StatCards[1] = StatCards[1] with { Title = AttendanceStrings.PresentToday };
            StatCards[2] = StatCards[2] with { Title = AttendanceStrings.Late };
            StatCards[3] = StatCards[3] with { Title = AttendanceStrings.OnLeave };
        }

        if (Departments.Count > 0)
        {
            // The comparison must run before index 0 is overwritten. Otherwise a selection holding
            // the old-language "all" label would no longer match any entry.
            var wasAll = SelectedDepartment == Departments[0];
            Departments[0] = AttendanceStrings.AllDepartments;
            if (wasAll)
                SelectedDepartment = AttendanceStrings.AllDepartments;
        }
    }

    [RelayCommand]
    private async Task ApplyFiltersAsync()
    {
        await LoadDashboardAsync();
    }

    [RelayCommand]
    private void ClearFilters()
    {
        SelectedDepartment = AttendanceStrings.AllDepartments;
        // Resets the fields only; the dashboard keeps its current data until ApplyFilters or a
        // quarter switch reloads it.
        FilterDate = DateTime.Today.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
    }

    public async Task LoadDashboardAsync()
    {
        _setBusy(true);
        _setError(null);

        try
        {
            DateOnly? filter = null;
            // Text that does not parse sends a null date to the service instead of failing. It is
            // read as it is written (month first, or the calendar's "MMM dd, yyyy"), whatever the culture.
            if (DateOnly.TryParse(FilterDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
                filter = parsed;

            // Only the parsed date is passed to the service. A null result returns early, keeping
            // the current cards, bars and logs; the finally still clears busy.
            var dash = await _attendanceService.GetDashboardAsync(filter);
            if (dash is null) return;

            // The cards are rebuilt from scratch in a fixed order: total, present, late, on leave.
            // RefreshLocalized depends on that order.
            StatCards.Clear();
            StatCards.Add(new AttendanceStatCard(
                AttendanceStrings.TotalEmployees,
                dash.TotalEmployees.ToString("N0"),
                "",
                true,
                "M0 9V7.81875C0 7.28125 0.275 6.84375 0.825 6.50625C1.375 6.16875 2.1 6 3 6C3.1625 6 3.31875 6.00312 3.46875 6.00937C3.61875 6.01562 3.7625 6.03125 3.9 6.05625C3.725 6.31875 3.59375 6.59375 3.50625 6.88125C3.41875 7.16875 3.375 7.46875 3.375 7.78125V9H0ZM4.5 9V7.78125C4.5 7.38125 4.60938 7.01562 4.82812 6.68437C5.04688 6.35312 5.35625 6.0625 5.75625 5.8125C6.15625 5.5625 6.63438 5.375 7.19063 5.25C7.74688 5.125 8.35 5.0625 9 5.0625C9.6625 5.0625 10.2719 5.125 10.8281 5.25C11.3844 5.375 11.8625 5.5625 12.2625 5.8125C12.6625 6.0625 12.9688 6.35312 13.1813 6.68437C13.3938 7.01562 13.5 7.38125 13.5 7.78125V9H4.5ZM14.625 9V7.78125C14.625 7.45625 14.5844 7.15 14.5031 6.8625C14.4219 6.575 14.3 6.30625 14.1375 6.05625C14.275 6.03125 14.4156 6.01562 14.5594 6.00937C14.7031 6.00312 14.85 6 15 6C15.9 6 16.625 6.16562 17.175 6.49687C17.725 6.82812 18 7.26875 18 7.81875V9H14.625ZM6.09375 7.5H11.925C11.8 7.25 11.4531 7.03125 10.8844 6.84375C10.3156 6.65625 9.6875 6.5625 9 6.5625C8.3125 6.5625 7.68438 6.65625 7.11563 6.84375C6.54688 7.03125 6.20625 7.25 6.09375 7.5ZM3 5.25C2.5875 5.25 2.23438 5.10312 1.94063 4.80937C1.64688 4.51562 1.5 4.1625 1.5 3.75C1.5 3.325 1.64688 2.96875 1.94063 2.68125C2.23438 2.39375 2.5875 2.25 3 2.25C3.425 2.25 3.78125 2.39375 4.06875 2.68125C4.35625 2.96875 4.5 3.325 4.5 3.75C4.5 4.1625 4.35625 4.51562 4.06875 4.80937C3.78125 5.10312 3.425 5.25 3 5.25ZM15 5.25C14.5875 5.25 14.2344 5.10312 13.9406 4.80937C13.6469 4.51562 13.5 4.1625 13.5 3.75C13.5 3.325 13.6469 2.96875 13.9406 2.68125C14.2344 2.39375 14.5875 2.25 15 2.25C15.425 2.25 15.7813 2.39375 16.0688 2.68125C16.3563 2.96875 16.5 3.325 16.5 3.75C16.5 4.1625 16.3563 4.51562 16.0688 4.80937C15.7813 5.10312 15.425 5.25 15 5.25ZM9 4.5C8.375 4.5 7.84375 4.28125 7.40625 3.84375C6.96875 3.40625 6.75 2.875 6.75 2.25C6.75 1.6125 6.96875 1.07812 7.40625 0.646874C7.84375 0.215625 8.375 0 9 0C9.6375 0 10.1719 0.215625 10.6031 0.646874C11.0344 1.07812 11.25 1.6125 11.25 2.25C11.25 2.875 11.0344 3.40625 10.6031 3.84375C10.1719 4.28125 9.6375 4.5 9 4.5ZM9 3C9.2125 3 9.39062 2.92812 9.53438 2.78437C9.67813 2.64062 9.75 2.4625 9.75 2.25C9.75 2.0375 9.67813 1.85937 9.53438 1.71562C9.39062 1.57187 9.2125 1.5 9 1.5C8.7875 1.5 8.60938 1.57187 8.46563 1.71562C8.32188 1.85937 8.25 2.0375 8.25 2.25C8.25 2.4625 8.32188 2.64062 8.46563 2.78437C8.60938 2.92812 8.7875 3 9 3Z",
                "#EFF6FF",
                "#074BB6"));
            StatCards.Add(new AttendanceStatCard(
                AttendanceStrings.PresentToday,
                dash.PresentToday.ToString("N0"),
                $"+{dash.PresentToday * 100 / Math.Max(dash.TotalEmployees, 1)}%",
                true,
                "M0 12V9.89999C0 9.48749 0.10625 9.09999 0.31875 8.73749C0.53125 8.37499 0.825 8.09999 1.2 7.91249C1.8375 7.58749 2.55625 7.31249 3.35625 7.08749C4.15625 6.86249 5.0375 6.74999 6 6.74999C6.375 6.74999 6.74063 6.76874 7.09688 6.80624C7.45313 6.84374 7.8 6.89999 8.1375 6.97499L6.825 8.28749C6.6875 8.26249 6.55313 8.24999 6.42188 8.24999C6.29063 8.24999 6.15 8.24999 6 8.24999C5.1125 8.24999 4.31563 8.35624 3.60938 8.56874C2.90313 8.78124 2.325 9.01249 1.875 9.26249C1.7625 9.32499 1.67188 9.41249 1.60313 9.52499C1.53438 9.63749 1.5 9.76249 1.5 9.89999V10.5H6.1875L7.6875 12H0ZM10.1625 12.3L7.575 9.71249L8.625 8.66249L10.1625 10.2L13.95 6.41249L15 7.46249L10.1625 12.3ZM6 5.99999C6 5.99999 5.79375 5.99999 5.38125 5.99999C4.96875 5.99999 4.46875 5.70624 3.88125 5.11874C3.29375 4.53124 3 3.82499 3 2.99999C3 2.17499 3.29375 1.46874 3.88125 0.881237C4.46875 0.293737 5.175 -1.23978e-05 6 -1.23978e-05C6.825 -1.23978e-05 7.53125 0.293737 8.11875 0.881237C8.70625 1.46874 9 2.17499 9 2.99999C9 3.82499 8.70625 4.53124 8.11875 5.11874C7.53125 5.70624 6.825 5.99999 6 5.99999ZM6 4.49999C6 4.49999 6.10313 4.49999 6.30938 4.49999C6.51563 4.49999 6.76563 4.35311 7.05938 4.05936C7.35313 3.76561 7.5 3.41249 7.5 2.99999C7.5 2.58749 7.35313 2.23436 7.05938 1.94061C6.76563 1.64686 6.4125 1.49999 6 1.49999C5.5875 1.49999 5.23438 1.64686 4.94063 1.94061C4.64688 2.23436 4.5 2.58749 4.5 2.99999C4.5 3.41249 4.64688 3.76561 4.94063 4.05936C5.23438 4.35311 5.5875 4.49999 6 4.49999Z",
                "#D1FAE5",
                "#047857"));
            StatCards.Add(new AttendanceStatCard(
                AttendanceStrings.Late,
                dash.LateToday.ToString("N0"),
                "",
                false,
                "M9.975 11.025L11.025 9.975L8.25 7.2V3.75H6.75V7.8L9.975 11.025ZM7.5 15C6.4625 15 5.4875 14.8031 4.575 14.4094C3.6625 14.0156 2.86875 13.4812 2.19375 12.8062C1.51875 12.1312 0.984375 11.3375 0.590625 10.425C0.196875 9.5125 0 8.5375 0 7.5C0 6.4625 0.196875 5.4875 0.590625 4.575C0.984375 3.6625 1.51875 2.86875 2.19375 2.19375C2.86875 1.51875 3.6625 0.984374 4.575 0.590625C5.4875 0.196875 6.4625 -9.53674e-07 7.5 -9.53674e-07C8.5375 -9.53674e-07 9.5125 0.196875 10.425 0.590625C11.3375 0.984374 12.1313 1.51875 12.8063 2.19375C13.4813 2.86875 14.0156 3.6625 14.4094 4.575C14.8031 5.4875 15 6.4625 15 7.5C15 8.5375 14.8031 9.5125 14.4094 10.425C14.0156 11.3375 13.4813 12.1312 12.8063 12.8062C12.1313 13.4812 11.3375 14.0156 10.425 14.4094C9.5125 14.8031 8.5375 15 7.5 15Z",
                "#FEF3C7",
                "#D97706"));
            StatCards.Add(new AttendanceStatCard(
                AttendanceStrings.OnLeave,
                dash.OnLeaveToday.ToString("N0"),
                "",
                true,
                "M5.025 12.525L3.975 11.475L5.7 9.75L3.975 8.025L5.025 6.975L6.75 8.7L8.475 6.975L9.525 8.025L7.8 9.75L9.525 11.475L8.475 12.525L6.75 10.8L5.025 12.525ZM1.5 15C1.0875 15 0.734375 14.8531 0.440625 14.5594C0.146875 14.2656 0 13.9125 0 13.5V3C0 2.5875 0.146875 2.23437 0.440625 1.94062C0.734375 1.64687 1.0875 1.5 1.5 1.5H2.25V-9.53674e-07H3.75V1.5H9.75V-9.53674e-07H11.25V1.5H12C12.4125 1.5 12.7656 1.64687 13.0594 1.94062C13.3531 2.23437 13.5 2.5875 13.5 3V13.5C13.5 13.9125 13.3531 14.2656 13.0594 14.5594C12.7656 14.8531 12.4125 15 12 15H1.5ZM1.5 13.5H12V6H1.5V13.5Z",
                "#EDE9FE",
                "#E11D48"));

            // Each bar is the present share of that day's four counts, e.g. 8 present, 1 absent, 1
            // late and 0 on leave gives 8 / 10 = 0.8. A day with no counts gets 0. The label is
            // the first three characters of the day name, e.g. "Monday" becomes "Mon".
            BarEntries.Clear();
            if (dash.WeeklyOverview is not null)
            {
                foreach (var pt in dash.WeeklyOverview)
                {
                    var total = pt.PresentCount + pt.AbsentCount + pt.LateCount + pt.OnLeaveCount;
                    var pct = total > 0 ? (double)pt.PresentCount / total : 0;
                    BarEntries.Add(new AttendanceBarEntry(pt.DayName[..3], pct));
                }
            }

            // The logs are loaded inside the same try, but their own catch means a failure there
            // shows a dialog without setting the error text.
            await LoadRecentLogsAsync();
        }
        catch (Exception ex)
        {
            // Any failure while parsing, calling the service or building the cards sets the short
            // page error and also shows the exception message in a dialog.
            _setError(AttendanceStrings.InitializeFailed);
            _errorDialogs.ShowError(AttendanceStrings.AttendanceTitle, ex.Message);
        }
        finally
        {
            _setBusy(false);
        }
    }

    /// <summary>
    /// Public so the logs can be refreshed without rebuilding the cards; it does not touch the busy
    /// flag or the page error text.
    /// </summary>
    public async Task LoadRecentLogsAsync()
    {
        try
        {
            // Only the first page of five rows is fetched, newest date first. The date,
            // department and quarter filters are not applied here.
            var filter = new AttendanceLogFilterDto(
                SearchTerm: null,
                EmployeeId: null,
                DepartmentId: null,
                DateFrom: null,
                DateTo: null,
                Status: null,
                Page: 1,
                PageSize: 5,
                SortBy: "Date",
                SortDescending: true);

            var result = await _attendanceService.GetLogsAsync(filter);

            // The list is emptied before the null check, so a missing result or item list leaves
            // no rows instead of stale ones.
            RecentLogs.Clear();
            if (result?.Items is null) return;

            foreach (var log in result.Items)
            {
                // A missing department is shown as a dash; initials, date and times are formatted
                // by the shared helper so these rows match the rest of the attendance pages.
                RecentLogs.Add(new AttendanceLogItem(
                    log.EmployeeId,
                    log.EmployeeName,
                    log.DepartmentName ?? "—",
                    AttendanceUiFormatter.GetInitials(log.EmployeeName),
                    AttendanceUiFormatter.FormatDate(log.Date),
                    AttendanceUiFormatter.FormatTime(log.CheckInTime),
                    AttendanceUiFormatter.FormatTime(log.CheckOutTime),
                    log.StatusName));
            }
        }
        catch (Exception ex)
        {
            // Failures only raise the dialog; the rows already cleared stay empty until the next
            // successful load.
            _errorDialogs.ShowError(AttendanceStrings.AttendanceTitle, ex.Message);
        }
    }
}
