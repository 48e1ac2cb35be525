/*
 * Drives the per-employee attendance page for one calendar month at a time. LoadAsync sets the
 * employee and resets to the current month, and the previous and next month commands shift that
 * month; each path refreshes the labels and then reloads. Loading fetches the period summary and
 * the daily logs from the attendance service. It fills the header properties from the summary and
 * rebuilds the log rows, which the export command writes to CSV.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Navigation;

namespace HRSystem.Client.ViewModels.Pages.Attendance;

public partial class EmployeeAttendanceViewModel : ObservableObject
{
    private readonly IAttendanceService _attendanceService;
    private readonly IErrorDialogService _errorDialogs;
    private readonly ICsvExportService _csvExport;
    private readonly INotificationService _notifications;

    private Guid _employeeId;
    /// <summary>
    /// Always held at day 1 of a month, so AddMonths keeps it on the first.
    /// </summary>
    private DateOnly _currentMonth = new(DateTime.Today.Year, DateTime.Today.Month, 1);

    [ObservableProperty] private string _empName = string.Empty;
    [ObservableProperty] private string _empTitle = string.Empty;
    [ObservableProperty] private string _empCode = string.Empty;
    [ObservableProperty] private string _empDepartment = string.Empty;
    [ObservableProperty] private string _empInitials = string.Empty;
    [ObservableProperty] private string? _empPhotoPath;
    [ObservableProperty] private bool _hasPhoto;
    /// <summary>
    /// Dash placeholders stay until a summary arrives.
    /// </summary>
    [ObservableProperty] private string _totalWorkHours = "—";
    [ObservableProperty] private string _avgCheckIn = "—";
    [ObservableProperty] private string _daysPresent = "—";
    [ObservableProperty] private string _daysAbsent = "—";
    [ObservableProperty] private string _logTitle = string.Empty;
    [ObservableProperty] private string _currentMonthLabel = string.Empty;

    public ObservableCollection<EmployeeAttendanceLogEntry> LogEntries { get; } = [];

    public EmployeeAttendanceViewModel(
        IAttendanceService attendanceService,
        IErrorDialogService errorDialogs,
        ICsvExportService csvExport,
        INotificationService notifications)
    {
        _attendanceService = attendanceService;
        _errorDialogs = errorDialogs;
        _csvExport = csvExport;
        _notifications = notifications;
    }

    [RelayCommand]
    private void GoBack()
    {
        WeakReferenceMessenger.Default.Send(new NavigateToPageMessage(PageKey.Attendance));
    }

    [RelayCommand]
    private void ViewFullProfile()
    {
        WeakReferenceMessenger.Default.Send(new NavigateToEmployeeProfileMessage(_employeeId));
    }

    [RelayCommand]
    private void ExportLog()
    {
        // An empty month shows a warning and opens no save dialog.
        if (LogEntries.Count == 0)
        {
            _notifications.ShowWarning("Export", "No attendance logs to export.");
            return;
        }

        // A blank employee code falls back to "employee", so the file name stays non-empty; the
        // period is formatted as yyyy-MM.
        var code = string.IsNullOrWhiteSpace(EmpCode) ? "employee" : EmpCode;
        var period = _currentMonth.ToString("yyyy-MM");
        var fileName = $"attendance-{code}-{period}.csv";
        var headers = new[] { "Date", "Day", "Status", "Clock In", "Clock Out", "Work Hours", "Remarks" };
        _csvExport.TrySaveCsv("Export Attendance Log", fileName, headers, LogEntries.Select(e =>
            new[] { e.Date, e.DayName, e.Status, e.ClockIn, e.ClockOut, e.WorkHours, e.Remarks }));
    }

    [RelayCommand]
    private async Task PrevMonth()
    {
        _currentMonth = _currentMonth.AddMonths(-1);
        UpdateMonthLabel();
        await LoadMonthAsync();
    }

    [RelayCommand]
    private async Task NextMonth()
    {
        _currentMonth = _currentMonth.AddMonths(1);
        UpdateMonthLabel();
        await LoadMonthAsync();
    }

    public async Task LoadAsync(Guid employeeId)
    {
        _employeeId = employeeId;
        _currentMonth = new DateOnly(DateTime.Today.Year, DateTime.Today.Month, 1);
        UpdateMonthLabel();
        await LoadMonthAsync();
    }

    /// <summary>
    /// Falls back to the key itself when the resource is missing or not a string.
    /// </summary>
    private static string Res(string key) =>
        System.Windows.Application.Current.Resources[key] as string ?? key;

    private void UpdateMonthLabel()
    {
        var monthLabel = _currentMonth.ToString("MMMM yyyy");
        CurrentMonthLabel = monthLabel;
        LogTitle = Res("Att_EmpLogTitle") + " - " + monthLabel;
    }

    private async Task LoadMonthAsync()
    {
        try
        {
            var from = _currentMonth;
            // Last day of the month: from the 1st of a 30-day month, AddMonths(1) gives the 1st of
            // the next month and minus one day gives the 30th.
            var to = from.AddMonths(1).AddDays(-1);
            var summary = await _attendanceService.GetEmployeeSummaryAsync(_employeeId, from, to);
            // A null summary leaves the header showing whatever the previous load set, yet the
            // logs below are still fetched.
            if (summary is not null)
            {
                EmpName = summary.EmployeeName;
                EmpTitle = summary.PositionTitle ?? string.Empty;
                EmpCode = summary.EmployeeCode ?? string.Empty;
                EmpDepartment = summary.DepartmentName ?? string.Empty;
                EmpInitials = AttendanceUiFormatter.GetInitials(summary.EmployeeName);
                EmpPhotoPath = summary.ProfilePictureUrl;
                HasPhoto = !string.IsNullOrEmpty(summary.ProfilePictureUrl);
                TotalWorkHours = $"{summary.TotalHoursInPeriod:F1}h";
                AvgCheckIn = summary.AverageCheckIn.HasValue
                    ? AttendanceUiFormatter.FormatTime(summary.AverageCheckIn.Value)
                    : "—";
                DaysPresent = summary.PresentDays.ToString();
                DaysAbsent = summary.AbsentDays.ToString();
            }

            var days = await _attendanceService.GetEmployeeLogsAsync(_employeeId, from, to);
            BuildLogEntries(days);
        }
        catch (Exception ex)
        {
            _errorDialogs.ShowError("Attendance", ex.Message);
        }
    }

    private void BuildLogEntries(List<EmployeeAttendanceDayDto>? days)
    {
        LogEntries.Clear();
        // A null day list leaves the log empty.
        foreach (var day in days ?? [])
        {
            LogEntries.Add(new EmployeeAttendanceLogEntry(
                AttendanceUiFormatter.FormatDate(day.Date),
                day.Date.ToString("dddd", System.Globalization.CultureInfo.CurrentCulture),
                day.StatusName,
                AttendanceUiFormatter.FormatTime(day.CheckInTime),
                AttendanceUiFormatter.FormatTime(day.CheckOutTime),
                day is { IsWeekend: false, IsHoliday: false, IsFuture: false, IsNotEmployed: false }
                    ? AttendanceUiFormatter.FormatHours(day.TotalHours)
                    : day.TotalHours is > 0 ? AttendanceUiFormatter.FormatHours(day.TotalHours) : "—",
                day.LogStatus?.ToString() ?? string.Empty,
                day.IsAbsent,
                day.IsLate,
                day.IsWeekend || day.IsNotEmployed,
                day is { IsWeekend: false, IsHoliday: false, IsFuture: false, IsNotEmployed: false, IsPending: false } && (day.TotalHours ?? 0) == 0));
        }
    }
}
