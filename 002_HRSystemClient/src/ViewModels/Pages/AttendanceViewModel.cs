/*
 * Runs the attendance page by building five child view models for dashboard, logs, exceptions,
 * timesheets and dialogs, and wiring them together with callbacks. All children share this class's
 * single loading flag and error message. The dialogs child also gets refresh callbacks into the
 * other four and the employee list loaded here, and changes to its open-state flags are raised
 * again as changes of ActiveDialog. Setup loads the select lists and then the dashboard, once,
 * unless RefreshAsync clears the guard. Selecting a tab sets the index and reloads only that tab's
 * data.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Client.Services;
using HRSystem.Application.DTOs;
using HRSystem.Client.ViewModels.Pages.Attendance;
using System.ComponentModel;

namespace HRSystem.Client.ViewModels.Pages;

public partial class AttendanceViewModel : ObservableObject, IRefreshable
{
    private readonly IEmployeeService _employeeService;
    private readonly IErrorDialogService _errorDialogs;

    /// <summary>
    /// Filled by LoadEmployeesForSelectAsync. The dialogs child reads it through a getter lambda,
    /// so it sees the current list at call time rather than the empty list present at construction.
    /// </summary>
    private List<EmployeeSelectDto> _employeeSelectList = [];
    private List<DepartmentSelectDto> _departmentSelectList = [];

    /// <summary>
    /// Set before the awaits in InitializeAsync, so a second call made during a load returns at
    /// once. It stays true even when loading fails.
    /// </summary>
    private bool _initialized;

    public AttendanceViewModel(
        IAttendanceService attendanceService,
        ITimesheetService timesheetService,
        IEmployeeService employeeService,
        IErrorDialogService errorDialogs,
        INotificationService notifications,
        ISessionManager sessionManager)
    {
        _employeeService = employeeService;
        _errorDialogs = errorDialogs;

        // Children report busy state and messages through these setters, so every tab writes the
        // same IsLoading and ErrorMessage. The dashboard's last callback switches to the logs tab
        // ("1").
        Dashboard = new AttendanceDashboardViewModel(
            attendanceService,
            errorDialogs,
            busy => IsLoading = busy,
            msg => ErrorMessage = msg,
            () => SelectTab("1"));
        // After the logs child changes data, it refreshes the dashboard's recent logs through this
        // callback.
        Logs = new AttendanceLogsViewModel(
            attendanceService,
            sessionManager,
            notifications,
            errorDialogs,
            busy => IsLoading = busy,
            msg => ErrorMessage = msg,
            () => Dashboard.LoadRecentLogsAsync());
        Timesheets = new AttendanceTimesheetsViewModel(
            timesheetService,
            errorDialogs,
            notifications,
            busy => IsLoading = busy,
            msg => ErrorMessage = msg);
        Dialogs = new AttendanceDialogsViewModel(
            attendanceService,
            timesheetService,
            employeeService,
            errorDialogs,
            notifications,
            () => _employeeSelectList,
            () => IsLogsTab);
        Exceptions = new AttendanceExceptionsViewModel(
            attendanceService,
            errorDialogs,
            busy => IsLoading = busy,
            msg => ErrorMessage = msg,
            Dialogs,
            notifications);

        // These are set after construction because Exceptions takes Dialogs in its constructor, so
        // Dialogs must exist first and cannot receive the Exceptions reload until now.
        Dialogs.SetRefreshCallbacks(
            () => Dashboard.LoadRecentLogsAsync(),
            () => Logs.LoadLogsAsync(),
            () => Exceptions.LoadExceptionsAsync(),
            () => Timesheets.LoadTimesheetsAsync());
        Timesheets.AttachDialogs(Dialogs);
        // Reads the period currently selected in the timesheets tab each time the dialogs ask,
        // rather than once.
        Dialogs.SetTimesheetPeriodResolver(() =>
        {
            Timesheets.GetSelectedTimesheetPeriod(out var start, out var end);
            return (start, end);
        });
        Dialogs.PropertyChanged += OnDialogsPropertyChanged;

        // Re-localizes every child whenever the language changes.
        LocalizationManager.LanguageChanged += (_, _) =>
        {
            Dashboard.RefreshLocalized();
            Logs.RefreshLocalized();
            Timesheets.RefreshLocalized();
            Exceptions.RefreshLocalized();
            Dialogs.RefreshLocalized();
        };

        // The task is discarded; InitializeAsync catches its own exceptions and shows them in an
        // error dialog.
        _ = InitializeAsync();
    }

    public async Task RefreshAsync()
    {
        // Clearing the guard lets InitializeAsync reload the select lists and dashboard. The other
        // tabs reload only when they are selected again.
        _initialized = false;
        await InitializeAsync();
    }

    [RelayCommand]
    private void AddNewLog()
    {
        Dialogs.OpenNewLogDialog();
    }

    [RelayCommand]
    private void AddMissingTime()
    {
        Dialogs.OpenAddMissingTimeBlank();
    }

    [RelayCommand]
    private void SendToPayroll()
    {
        Dialogs.OpenConfirmPayrollDialog();
    }

    /// <summary>
    /// ActiveDialog is computed, so its change must be raised by hand when one of the six open
    /// flags changes. Other dialog properties are ignored.
    /// </summary>
    private void OnDialogsPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(AttendanceDialogsViewModel.IsLogAttendanceOpen)
            or nameof(AttendanceDialogsViewModel.IsAddMissingTimeOpen)
            or nameof(AttendanceDialogsViewModel.IsConfirmPayrollOpen)
            or nameof(AttendanceDialogsViewModel.IsRejectTimesheetOpen)
            or nameof(AttendanceDialogsViewModel.IsConfirmGenerateTimesheetsOpen)
            or nameof(AttendanceDialogsViewModel.IsTimesheetDetailsOpen))
        {
            OnPropertyChanged(nameof(ActiveDialog));
        }
    }

    public AttendanceLogsViewModel Logs { get; }
    public AttendanceDashboardViewModel Dashboard { get; }
    public AttendanceExceptionsViewModel Exceptions { get; }
    public AttendanceTimesheetsViewModel Timesheets { get; }
    public AttendanceDialogsViewModel Dialogs { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAttendanceTab))]
    [NotifyPropertyChangedFor(nameof(IsLogsTab))]
    [NotifyPropertyChangedFor(nameof(IsExceptionsTab))]
    [NotifyPropertyChangedFor(nameof(IsTimesheetsTab))]
    private int _selectedTabIndex;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string? _errorMessage;

    /// <summary>
    /// Yields this view model while any of the six dialogs is open and null otherwise. For example,
    /// IsConfirmPayrollOpen alone being true yields this.
    /// </summary>
    public AttendanceViewModel? ActiveDialog =>
        Dialogs.IsLogAttendanceOpen || Dialogs.IsAddMissingTimeOpen || Dialogs.IsConfirmPayrollOpen
        || Dialogs.IsRejectTimesheetOpen || Dialogs.IsConfirmGenerateTimesheetsOpen
        || Dialogs.IsTimesheetDetailsOpen
            ? this
            : null;

    public async Task InitializeAsync()
    {
        if (_initialized)
            return;

        _initialized = true;
        try
        {
            // Select lists load first so the children have departments before the dashboard loads.
            // LoadEmployeesForSelectAsync catches its own errors, so the dashboard still loads
            // after a failure there.
            await LoadEmployeesForSelectAsync();
            await Dashboard.LoadDashboardAsync();
        }
        catch (Exception ex)
        {
            ErrorMessage = AttendanceStrings.InitializeFailed;
            _errorDialogs.ShowError("Attendance", ex.Message);
        }
    }

    public bool IsAttendanceTab => SelectedTabIndex == 0;
    public bool IsLogsTab => SelectedTabIndex == 1;
    public bool IsExceptionsTab => SelectedTabIndex == 2;
    public bool IsTimesheetsTab => SelectedTabIndex == 3;

    [RelayCommand]
    private async Task SelectTab(string index)
    {
        // int.Parse throws on non-numeric text. A number outside 0–3 sets the index but loads
        // nothing and leaves all four tab flags false.
        SelectedTabIndex = int.Parse(index);
        switch (SelectedTabIndex)
        {
            case 0:
                await Dashboard.LoadDashboardAsync();
                break;
            case 1:
                await Logs.LoadLogsAsync();
                break;
            case 2:
                await Exceptions.LoadExceptionsAsync();
                break;
            case 3:
                await Timesheets.LoadTimesheetsAsync();
                break;
        }
    }

    private async Task LoadEmployeesForSelectAsync()
    {
        try
        {
            _employeeSelectList = await _employeeService.GetEmployeesForSelectAsync();
            // If this call throws, the employee list has already been replaced, the department
            // list keeps its old value, and no child is synced.
            _departmentSelectList = await _employeeService.GetDepartmentsForSelectAsync();
            Dashboard.SyncDepartmentsFromMaster(_departmentSelectList);
            Logs.SyncDepartmentsFromMaster(_departmentSelectList);
            Timesheets.SyncDepartmentsFromMaster(_departmentSelectList);
            Exceptions.SyncDepartmentsFromMaster(_departmentSelectList);
        }
        catch (Exception ex)
        {
            ErrorMessage = AttendanceStrings.InitializeFailed;
            _errorDialogs.ShowError("Attendance", ex.Message);
        }
    }
}
