/*
 * Drives a monthly leave calendar tab. It keeps a selected month and department, fetches that
 * month's leave entries from the leave service and rebuilds the observable day list. Choosing a
 * month string parses it back into the month start, and choosing a department or month starts a
 * fire-and-forget load. Department options are fetched lazily on the first load, with an "All"
 * entry first. A version counter lets only the newest load replace the days and clear the loading
 * flag. InitCalendarMonthOptions must run after construction so the month picker has options and a
 * selection.
 */
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Leaves;
using HRSystem.Client.Models;
using HRSystem.Client.Services;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace HRSystem.Client.ViewModels.Pages.Leaves;

/// <summary>Calendar tab — monthly leave calendar with department filter.</summary>
public partial class LeavesCalendarViewModel : ObservableObject
{
    private readonly ILeaveService _leaveService;
    private readonly IEmployeeService _employeeService;
    private readonly LeavesDialogsViewModel _dialogs;
    /// <summary>
    /// First day of the shown month. Only its year and month are sent with calendar requests.
    /// </summary>
    private DateTime _calendarMonth;
    /// <summary>
    /// Set before fetching, so departments are requested once per instance even when that request
    /// fails.
    /// </summary>
    private bool _departmentsLoaded;
    /// <summary>
    /// Lets EnsureDepartmentsLoadedAsync set the default department without the change handler
    /// starting a second load.
    /// </summary>
    private bool _suppressDepartmentReload;
    /// <summary>
    /// Incremented by each LoadAsync. A load whose captured value no longer matches discards its
    /// result.
    /// </summary>
    private int _loadVersion;

    [ObservableProperty]
    private DepartmentSelectDto? _selectedDepartment;

    [ObservableProperty]
    private string _selectedCalendarMonth;

    [ObservableProperty]
    private bool _isLoading;

    public LeavesCalendarViewModel(
        ILeaveService leaveService,
        IEmployeeService employeeService,
        LeavesDialogsViewModel dialogs)
    {
        _leaveService = leaveService;
        _employeeService = employeeService;
        _dialogs = dialogs;
        _calendarMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        CalendarMonthOptions = new ObservableCollection<string>();
        DepartmentOptions = new ObservableCollection<DepartmentSelectDto>();
        _selectedCalendarMonth = string.Empty;
        CalendarDays = new ObservableCollection<CalendarDay>();
    }

    private static string Res(string key) =>
        System.Windows.Application.Current?.Resources[key] as string ?? key;

    /// <summary>
    /// The same culture must both format the month options and parse the selected text back, or the
    /// parse in OnSelectedCalendarMonthChanged fails.
    /// </summary>
    private static CultureInfo MonthCulture =>
        LocalizationManager.CurrentCulture.StartsWith("ar", StringComparison.OrdinalIgnoreCase)
            ? new CultureInfo("ar")
            : CultureInfo.InvariantCulture;

    public string CalendarMonthLabel => _calendarMonth.ToString("MMMM yyyy", MonthCulture);

    public ObservableCollection<string> CalendarMonthOptions { get; }
    public ObservableCollection<DepartmentSelectDto> DepartmentOptions { get; }

    /// <summary>Call once after construction to populate month options.</summary>
    public void InitCalendarMonthOptions()
    {
        CalendarMonthOptions.Clear();
        var today = DateTime.Today;
        // Produces thirteen options: six months back, the current month and six months ahead.
        for (int i = -6; i <= 6; i++)
        {
            var start = new DateTime(today.Year, today.Month, 1).AddMonths(i);
            CalendarMonthOptions.Add(start.ToString("MMMM yyyy", MonthCulture));
        }
        // Assigning the selection runs OnSelectedCalendarMonthChanged, which parses it and starts
        // a load.
        SelectedCalendarMonth = _calendarMonth.ToString("MMMM yyyy", MonthCulture);
    }

    public ObservableCollection<CalendarDay> CalendarDays { get; }

    [RelayCommand]
    private Task OpenAddLeaveEntryAsync() => _dialogs.ShowAddLeaveEntryAsync();

    private async Task EnsureDepartmentsLoadedAsync()
    {
        if (_departmentsLoaded)
            return;

        _departmentsLoaded = true;
        DepartmentOptions.Clear();

        // Guid.Empty marks the all-departments entry, and LoadAsync turns it into a null
        // department filter.
        var all = new DepartmentSelectDto(Guid.Empty, Res("Leave_AllDepts"), "", "");
        DepartmentOptions.Add(all);

        try
        {
            var list = await _employeeService.GetDepartmentsForSelectAsync()
                       ?? new System.Collections.Generic.List<DepartmentSelectDto>();
            foreach (var d in list)
                DepartmentOptions.Add(d);
        }
        catch
        {
            // Still show "All" if the request fails.
        }

        _suppressDepartmentReload = true;
        try
        {
            // Keeps an existing choice and only defaults to "All" when nothing is selected.
            SelectedDepartment ??= all;
        }
        finally
        {
            _suppressDepartmentReload = false;
        }
    }

    public async Task LoadAsync(CancellationToken cancellationToken = default)
    {
        // The version is captured before any await, so a later call can overtake this one.
        var version = ++_loadVersion;
        IsLoading = true;
        try
        {
            await EnsureDepartmentsLoadedAsync();

            // A null selection or the all-departments entry sends no department filter.
            Guid? departmentId = (SelectedDepartment?.Id is { } did && did != Guid.Empty)
                ? did
                : null;

            var calendar = await _leaveService.GetCalendarAsync(_calendarMonth.Year, _calendarMonth.Month, departmentId);
            // A null result, or one overtaken by a newer load, leaves the previously shown days in
            // place.
            if (calendar is null || version != _loadVersion) return;

            // Rebuilt in place so bindings to the existing collection keep working.
            CalendarDays.Clear();
            foreach (var day in calendar.Days)
            {
                var entries = day.Entries.Select(e =>
                    new LeaveCalendarEntry(e.EmployeeName, e.LeaveTypeKey))
                    .ToList();
                CalendarDays.Add(new CalendarDay(day.DayNumber, day.IsToday, entries));
            }
        }
        finally { if (version == _loadVersion) IsLoading = false; }
    }

    partial void OnSelectedDepartmentChanged(DepartmentSelectDto? value)
    {
        // Skips the reload while the default department is being set inside a load that is already
        // running.
        if (_suppressDepartmentReload) return;
        // Fire-and-forget: a load overtaken by a newer one drops its result.
        _ = LoadAsync();
    }

    partial void OnSelectedCalendarMonthChanged(string value)
    {
        // Empty or unparsable text is ignored, and the previous month stays shown.
        if (string.IsNullOrEmpty(value))
            return;
        if (!DateTime.TryParseExact(value, "MMMM yyyy", MonthCulture,
                DateTimeStyles.None, out var parsed))
            return;
        // The parsed value has day 1, so the field remains a month start.
        _calendarMonth = parsed;
        // The label is computed from a plain field, so its change is raised by hand.
        OnPropertyChanged(nameof(CalendarMonthLabel));
        _ = LoadAsync();
    }
}
