/*
 * Builds a CSV file for the report behind a chosen page by fetching rows from the matching service
 * and passing headers and string rows to the CSV export service. ExportAsync picks one private
 * exporter by PageKey. Each exporter fetches its data, shows a warning and stops when nothing
 * comes back, and otherwise saves. Attendance and payroll cover only the current month, read from
 * the local clock when the export starts. The performance report uses department summaries from a
 * single dashboard call instead of paged rows.
 */
using HRSystem.Client.Helpers;
using HRSystem.Client.ViewModels.Navigation;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Attendance;
using HRSystem.Application.DTOs.Leaves;
using HRSystem.Application.DTOs.Payroll;
using HRSystem.Application.DTOs.Performance;
using HRSystem.Application.DTOs.Recruitment;
using HRSystem.Client.ViewModels;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.Services;

public sealed class ReportExportService : IReportExportService
{
    /// <summary>
    /// One data service per report, plus the CSV writer and the notifier that every exporter uses
    /// for its empty-result warning.
    /// </summary>
    private readonly IEmployeeService _employeeService;
    private readonly IAttendanceService _attendanceService;
    private readonly ILeaveService _leaveService;
    private readonly IPayrollService _payrollService;
    private readonly IPerformanceService _performanceService;
    private readonly IRecruitmentService _recruitmentService;
    private readonly ICsvExportService _csvExport;
    private readonly INotificationService _notifications;

    public ReportExportService(
        IEmployeeService employeeService,
        IAttendanceService attendanceService,
        ILeaveService leaveService,
        IPayrollService payrollService,
        IPerformanceService performanceService,
        IRecruitmentService recruitmentService,
        ICsvExportService csvExport,
        INotificationService notifications)
    {
        _employeeService = employeeService;
        _attendanceService = attendanceService;
        _leaveService = leaveService;
        _payrollService = payrollService;
        _performanceService = performanceService;
        _recruitmentService = recruitmentService;
        _csvExport = csvExport;
        _notifications = notifications;
    }

    /// <summary>
    /// Export failures are not rethrown to the caller. Cancellation, including
    /// TaskCanceledException, which derives from OperationCanceledException, ends quietly, and any
    /// other exception becomes an error notification. Any PageKey outside the six cases gets a
    /// warning instead of a file.
    /// </summary>
    public async Task ExportAsync(PageKey targetPage, CancellationToken cancellationToken = default)
    {
        try
        {
            switch (targetPage)
            {
                case PageKey.Employee:
                    await ExportEmployeesAsync(cancellationToken);
                    break;
                case PageKey.Attendance:
                    await ExportAttendanceAsync(cancellationToken);
                    break;
                case PageKey.Leaves:
                    await ExportLeaveBalancesAsync(cancellationToken);
                    break;
                case PageKey.Payroll:
                    await ExportPayrollAsync(cancellationToken);
                    break;
                case PageKey.Performance:
                    await ExportPerformanceAsync(cancellationToken);
                    break;
                case PageKey.Recruitment:
                    await ExportRecruitmentAsync(cancellationToken);
                    break;
                default:
                    _notifications.ShowWarning("Export", "Export is not available for this report.");
                    break;
            }
        }
        catch (OperationCanceledException)
        {
            // User or page switch/cancel aborts the in-flight export; no spinner update, no popup.
        }
        catch (Exception ex)
        {
            // ex.Message is shown unchanged, so a failure in a data service or in the CSV writer
            // reaches the user in its own words.
            _notifications.ShowError("Export", ex.Message);
        }
    }

    private async Task ExportEmployeesAsync(CancellationToken cancellationToken)
    {
        // PagedFetchHelper supplies page and pageSize to the lambda, which builds a new filter for
        // each call. The eight leading filter arguments are null, so only paging and the FullName
        // sort are passed.
        var items = await PagedFetchHelper.FetchAllAsync(
            (page, pageSize) => _employeeService.GetEmployeesAsync(
                new EmployeeFilterDto(
                    null, null, null, null, null, null, null, null,
                    page, pageSize, "FullName", false)),
            cancellationToken);

        // Returning here means TrySaveCsv is never called for an empty list, so no file with only
        // a header is produced.
        if (items.Count == 0)
        {
            _notifications.ShowWarning("Export", "No employees to export.");
            return;
        }

        // Each row array has the same eight cells in the same order as the headers. Nullable
        // fields become empty strings so no cell is null. Select is lazy, so rows are built only
        // as TrySaveCsv enumerates them.
        _csvExport.TrySaveCsv(
            "Export Employee Report",
            "employee-report.csv",
            [
                "Name", "Employee ID", "Email", "Department",
                "Job Title", "Employment Type", "Status", "Hire Date"
            ],
            items.Select(e => new[]
            {
                e.FullName,
                e.EmployeeCode ?? string.Empty,
                e.Email,
                e.DepartmentName ?? string.Empty,
                e.PositionTitle ?? string.Empty,
                e.EmploymentTypeName,
                e.EmploymentStatusName,
                e.HireDate?.ToString("yyyy-MM-dd") ?? string.Empty
            }));
    }

    private async Task ExportAttendanceAsync(CancellationToken cancellationToken)
    {
        // Today is read once, so the filter range and the file name always refer to the same
        // month. For example, on the 17th the range covers days 1 through 17, and the file name is
        // attendance- followed by the year and month of from.
        var today = DateOnly.FromDateTime(DateTime.Today);
        var from = new DateOnly(today.Year, today.Month, 1);

        var items = await PagedFetchHelper.FetchAllAsync(
            (page, pageSize) => _attendanceService.GetLogsAsync(
                new AttendanceLogFilterDto(null, null, null, from, today, null, page, pageSize, "Date", true)),
            cancellationToken);

        if (items.Count == 0)
        {
            _notifications.ShowWarning("Export", "No attendance logs to export for the current month.");
            return;
        }

        // TotalHours uses F2, so 7.5 prints as 7.50 with the current culture's decimal separator,
        // and a missing value leaves the cell empty.
        _csvExport.TrySaveCsv(
            "Export Attendance Report",
            $"attendance-{from:yyyy-MM}.csv",
            [
                "Date", "Employee", "Employee ID", "Department",
                "Clock In", "Clock Out", "Hours", "Status"
            ],
            items.Select(l => new[]
            {
                l.Date.ToString("yyyy-MM-dd"),
                l.EmployeeName,
                l.EmployeeCode ?? string.Empty,
                l.DepartmentName ?? string.Empty,
                FormatTime(l.CheckInTime),
                FormatTime(l.CheckOutTime),
                l.TotalHours?.ToString("F2") ?? string.Empty,
                l.StatusName
            }));
    }

    private async Task ExportLeaveBalancesAsync(CancellationToken cancellationToken)
    {
        var items = await PagedFetchHelper.FetchAllAsync(
            (page, pageSize) => _leaveService.GetBalancesAsync(
                new LeaveBalanceFilterDto(null, null, page, pageSize)),
            cancellationToken);

        if (items.Count == 0)
        {
            _notifications.ShowWarning("Export", "No leave balances to export.");
            return;
        }

        // The numeric columns use ToString() with no format string, so their text follows the
        // value type and the current culture.
        _csvExport.TrySaveCsv(
            "Export Leave Balances",
            "leave-balances.csv",
            ["Employee", "Job Title", "Entitled", "Used", "Remaining", "Carried Over", "Unapproved"],
            items.Select(b => new[]
            {
                b.Name,
                b.JobTitle,
                b.TotalEntitled.ToString(),
                b.Used.ToString(),
                b.Remaining.ToString(),
                b.CarriedOver.ToString(),
                b.Unapproved.ToString()
            }));
    }

    private async Task ExportPayrollAsync(CancellationToken cancellationToken)
    {
        // One read of today drives both the requested year and month and the payroll-yyyy-MM file
        // name. The two trailing nulls leave the remaining filter arguments unset.
        var today = DateTime.Today;
        var items = await PagedFetchHelper.FetchAllAsync(
            (page, pageSize) => _payrollService.GetReportsEmployeeBreakdownAsync(
                new PayrollReportEmployeeFilterDto(
                    page,
                    pageSize,
                    today.Year,
                    today.Month,
                    null,
                    null)),
            cancellationToken);

        if (items.Count == 0)
        {
            _notifications.ShowWarning("Export", "No payroll data to export for the current period.");
            return;
        }

        // Money columns use F2, so a base salary of 2500 prints as 2500.00, and Status is written
        // through its own ToString.
        _csvExport.TrySaveCsv(
            "Export Payroll Report",
            $"payroll-{today:yyyy-MM}.csv",
            [
                "Employee", "Employee ID", "Job Title",
                "Base Salary", "Additions", "Deductions", "Net Pay",
                "Currency", "Status"
            ],
            items.Select(r => new[]
            {
                r.EmployeeName,
                r.EmployeeCode ?? string.Empty,
                r.JobTitle ?? string.Empty,
                r.BaseSalary.ToString("F2"),
                r.Additions.ToString("F2"),
                r.Deductions.ToString("F2"),
                r.NetPay.ToString("F2"),
                r.Currency,
                r.Status.ToString()
            }));
    }

    private async Task ExportPerformanceAsync(CancellationToken cancellationToken)
    {
        // The dashboard call takes no token, so cancellation is honoured only by the check after
        // it returns. A cancel during the call still stops the export before anything is saved.
        var dashboard = await _performanceService.GetDashboardAsync(null);

        // The property pattern is true when dashboard is null, when DepartmentHealth is null, or
        // when its Count is 0, so one test covers all three empty cases. It also lets the later
        // dereference of dashboard go ahead.
        if (dashboard?.DepartmentHealth is not { Count: > 0 })
        {
            _notifications.ShowWarning("Export", "No performance data to export.");
            return;
        }

        cancellationToken.ThrowIfCancellationRequested();

        // AverageScore prints one decimal and CompletionPercentage none, so 3.46 becomes 3.5 and
        // 87.6 becomes 88.
        _csvExport.TrySaveCsv(
            "Export Performance Report",
            "performance-departments.csv",
            ["Department", "Average Score", "Completion %", "Completed", "Total Reviews", "Employees"],
            dashboard.DepartmentHealth.Select(d => new[]
            {
                d.DepartmentName,
                d.AverageScore.ToString("F1"),
                d.CompletionPercentage.ToString("F0"),
                d.CompletedCount.ToString(),
                d.TotalCount.ToString(),
                d.EmployeeCount.ToString()
            }));
    }

    private async Task ExportRecruitmentAsync(CancellationToken cancellationToken)
    {
        // Only Page and PageSize are set on the filter; every other property keeps its initializer
        // default.
        var items = await PagedFetchHelper.FetchAllAsync(
            (page, pageSize) => _recruitmentService.GetCandidatesAsync(
                new RecruitmentCandidateFilterDto { Page = page, PageSize = pageSize }),
            cancellationToken);

        if (items.Count == 0)
        {
            _notifications.ShowWarning("Export", "No candidates to export.");
            return;
        }

        // AppliedDate and Rating are formatted directly with no empty-string fallback, and Rating
        // shows one decimal, so 4 prints as 4.0.
        _csvExport.TrySaveCsv(
            "Export Recruitment Report",
            "recruitment-candidates.csv",
            ["Name", "Email", "Applied Job", "Stage", "Applied Date", "Rating"],
            items.Select(c => new[]
            {
                c.Name,
                c.Email,
                c.AppliedJob,
                c.CurrentStageLabel,
                c.AppliedDate.ToString("yyyy-MM-dd"),
                c.Rating.ToString("F1")
            }));
    }

    /// <summary>
    /// The format uses hh, the hours component, not total hours. So 9 h 5 min prints as 09:05, and
    /// the day part of a span of 24 hours or more is dropped. A null time gives an empty cell.
    /// </summary>
    private static string FormatTime(TimeSpan? time) =>
        time is null ? string.Empty : time.Value.ToString(@"hh\:mm");
}
