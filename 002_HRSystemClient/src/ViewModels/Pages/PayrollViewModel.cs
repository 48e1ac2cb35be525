/*
 * Backs a WPF payroll page with four tabs: a dashboard, the lines of the current run, adjustments
 * and reports. InitializeAsync runs from the constructor and again after RefreshAsync: it loads
 * the company currency, looks for the run whose year and month match today, then loads all four
 * tabs at once. Switching tabs reloads only that tab. Run status and whether any entry is paid
 * feed UpdateActionAvailability, which decides through command CanExecute whether reprocessing,
 * salary sending and adjustment edits are allowed. Dashboard rows are paged in memory, while run
 * lines and the report breakdown are paged by the service. Employee names from loaded rows and
 * searches are indexed to ids, so the adjustment dialog can turn a typed name into an employee.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs.Payroll;
using HRSystem.Client.Models;
using HRSystem.Client.ViewModels.Navigation;
using HRSystem.Client.Services;
using HRSystem.Domain.Enums;
using CompanyProfileDto = HRSystem.Application.DTOs.CompanyProfileDto;

namespace HRSystem.Client.ViewModels.Pages;

public partial class PayrollViewModel : ObservableObject, IRefreshable
{
    /// <summary>
    /// Looks the key up in the running application's resources. If there is no current application,
    /// or the entry is missing or not a string, the key itself is returned, so the formatted text
    /// is never null.
    /// </summary>
    private static string ResP(string key) => System.Windows.Application.Current?.Resources[key] as string ?? key;

    /// <summary>
    /// The current page, total pages and total count are passed as format arguments 0, 1 and 2. The
    /// NotifyPropertyChangedFor attributes on the three dashboard paging fields raise change
    /// notifications for this property.
    /// </summary>
    public string DashboardPaginationInfo => string.Format(ResP("Pay_ShowingPages"), DashboardCurrentPage, DashboardTotalPages, DashboardTotalCount);
    /// <summary>
    /// Built the same way from the runs pager fields.
    /// </summary>
    public string RunsPaginationInfo => string.Format(ResP("Pay_ShowingPages"), RunsCurrentPage, RunsTotalPages, RunsTotalCount);
    /// <summary>
    /// Built the same way from the breakdown pager fields.
    /// </summary>
    public string BreakdownPaginationInfo => string.Format(ResP("Pay_ShowingPages"), BreakdownCurrentPage, BreakdownTotalPages, BreakdownTotalCount);
    private readonly IPayrollService _payrollService;
    private readonly ISettingsService _settingsService;
    private readonly INotificationService _notifications;

    /// <summary>
    /// Guard that makes InitializeAsync do its work once. RefreshAsync clears it to force a full
    /// reload, and OnTabActivatedAsync ignores tab switches while it is false.
    /// </summary>
    private bool _initialized;

    /// <summary>
    /// Id of the run for the current period, or null when no such run was found. Most loaders then
    /// show zeros or return early, and the run-level commands refuse to act.
    /// </summary>
    private Guid? _currentRunId;
    /// <summary>
    /// EnsureRunAsync resets both period fields to today on every initialization, so the page
    /// always shows the current month.
    /// </summary>
    private int _currentYear = DateTime.Today.Year;
    private int _currentMonth = DateTime.Today.Month;

    /// <summary>
    /// Maps display names to employee ids, ignoring case. It is filled from loaded rows and from
    /// employee searches, and SubmitAdjustmentAsync reads it. When two ids share a name, the one
    /// registered last wins.
    /// </summary>
    private readonly Dictionary<string, Guid> _employeeNameIndex = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Distinct names in the order they were first seen. This list feeds local suggestions for
    /// short queries and for an empty query.
    /// </summary>
    private readonly List<string> _seedEmployeeOrder = [];

    /// <summary>All dashboard rows (unfiltered); the visible page slice lives in <see cref="DashboardRows"/>.</summary>
    private readonly List<PayrollEmployeeRow> _allDashboardRows = [];
    /// <summary>
    /// The dashboard size only slices _allDashboardRows in memory. The runs and breakdown sizes are
    /// sent to the service as the page size.
    /// </summary>
    private const int DashboardPageSize = 10;
    private const int BreakdownPageSize = 10;
    private const int RunsPageSize = 10;
    /// <summary>
    /// Pager buttons for the dashboard, rebuilt by BuildDashboardPageNumbers after every page
    /// change.
    /// </summary>
    public ObservableCollection<PageItem> DashboardPageNumbers { get; } = [];

    /// <summary>
    /// Set from the matched run and from each dashboard load. Its change handler recomputes action
    /// availability and requeries the row and adjustment commands.
    /// </summary>
    [ObservableProperty]
    private PayrollRunStatus _currentRunStatus = PayrollRunStatus.Draft;
    /// <summary>
    /// CanExecute source for ReprocessCurrentRunCommand. Only UpdateActionAvailability writes it.
    /// </summary>
    [ObservableProperty] private bool _canReprocessRun = true;
    /// <summary>
    /// True when any dashboard row is Paid, counted over all rows and not just the visible page. It
    /// locks both reprocessing and adjustments.
    /// </summary>
    [ObservableProperty]
    private bool _hasPaidEntries;
    /// <summary>
    /// CanExecute source for the open, edit and delete adjustment commands. Unlike CanReprocessRun
    /// it does not require a run, so adjustments can be entered before any run exists.
    /// </summary>
    [ObservableProperty]
    private bool _canModifyAdjustments = true;
    /// <summary>
    /// Tab indexes 0 to 3 map to dashboard, run lines, adjustments and reports in
    /// OnTabActivatedAsync. Its change handler starts that tab's load.
    /// </summary>
    [ObservableProperty] private int _activeTab;

    /// <summary>
    /// Dashboard summary figures copied from the service. They are zeroed when there is no current
    /// run.
    /// </summary>
    [ObservableProperty] private decimal _totalPayroll;
    [ObservableProperty] private int _employeeCount;
    [ObservableProperty] private decimal _totalDeductions;
    [ObservableProperty] private decimal _totalAdditions;
    /// <summary>
    /// ISO 4217 currency code driving the amount mask. Defaults to
    /// EGP until the company settings load.
    /// </summary>
    [ObservableProperty] private string _currencyCode = "EGP";
    /// <summary>Mask unit for <see cref="CurrencyCode"/>.</summary>
    [ObservableProperty] private string _currencyUnit = HRSystem.Client.Models.Currency.UnitFor("EGP");
    /// <summary>
    /// Changing this page re-slices the in-memory rows through its change handler; no service call
    /// is made.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DashboardPaginationInfo))]
    private int _dashboardCurrentPage = 1;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DashboardPaginationInfo))]
    private int _dashboardTotalPages = 1;
    /// <summary>
    /// Count of all dashboard rows across pages, not just the visible slice.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DashboardPaginationInfo))]
    private int _dashboardTotalCount;
    /// <summary>
    /// Visible slice of at most DashboardPageSize rows.
    /// </summary>
    [ObservableProperty] private ObservableCollection<PayrollEmployeeRow> _dashboardRows = [];
    /// <summary>
    /// One service page of run lines for the current run, replaced on every runs page change.
    /// </summary>
    [ObservableProperty] private ObservableCollection<PayrollRunRow> _payrollRuns = [];

    /// <summary>
    /// Adjustment tab totals, taken from the service summary rather than summed from the loaded
    /// rows.
    /// </summary>
    [ObservableProperty] private decimal _totalBonuses;
    [ObservableProperty] private decimal _adjTotalDeductions;
    [ObservableProperty] private int _activeAdjustments;
    [ObservableProperty] private ObservableCollection<AdjustmentRow> _adjustments = [];

    /// <summary>
    /// Reports tab summary figures, zeroed when no run exists.
    /// </summary>
    [ObservableProperty] private decimal _reportsTotalPayroll;
    [ObservableProperty] private decimal _reportsDeductions;
    [ObservableProperty] private decimal _reportsAdditions;
    [ObservableProperty] private decimal _reportsEmployeeCost;

    /// <summary>
    /// Bars for the six-month trend chart. Each bar's height is its share of the largest month.
    /// </summary>
    [ObservableProperty] private ObservableCollection<MonthlyTrendBar> _monthlyTrends = [];

    /// <summary>
    /// Allocation amounts for the donut. BuildAllocationDonut turns them into the three geometries
    /// below.
    /// </summary>
    [ObservableProperty] private double _netPayPercent;
    [ObservableProperty] private decimal _allocNetPay;
    [ObservableProperty] private decimal _allocDeductions;
    [ObservableProperty] private decimal _allocAdditions;
    /// <summary>
    /// Null when that segment has nothing to draw.
    /// </summary>
    [ObservableProperty] private Geometry? _allocNetPayGeometry;
    [ObservableProperty] private Geometry? _allocDeductionsGeometry;
    [ObservableProperty] private Geometry? _allocAdditionsGeometry;

    /// <summary>
    /// Changing this page asks the service for that page of run lines.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(RunsPaginationInfo))]
    private int _runsCurrentPage = 1;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(RunsPaginationInfo))]
    private int _runsTotalPages = 1;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(RunsPaginationInfo))]
    private int _runsTotalCount;
    /// <summary>
    /// Pager buttons for the run lines, rebuilt after every run-lines load.
    /// </summary>
    public ObservableCollection<PageItem> RunsPageNumbers { get; } = [];

    /// <summary>
    /// Changing this page reloads the whole reports tab, including summary, trends and allocation,
    /// not only the breakdown rows.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(BreakdownPaginationInfo))]
    private int _breakdownCurrentPage = 1;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(BreakdownPaginationInfo))]
    private int _breakdownTotalPages = 1;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(BreakdownPaginationInfo))]
    private int _breakdownTotalCount;
    public ObservableCollection<PageItem> BreakdownPageNumbers { get; } = [];
    /// <summary>
    /// Uses the same row type as run lines, so the pay-statement command accepts rows from either
    /// tab.
    /// </summary>
    [ObservableProperty] private ObservableCollection<PayrollRunRow> _breakdownRows = [];
    /// <summary>
    /// Number of rows on the current breakdown page; BreakdownTotal holds the count across all
    /// pages.
    /// </summary>
    [ObservableProperty] private int _breakdownShown;
    [ObservableProperty] private int _breakdownTotal;

    /// <summary>
    /// Pay statement dialog state. OpenPayStatementAsync fills CurrentPayStatement before it sets
    /// the open flag.
    /// </summary>
    [ObservableProperty] private bool _isPayStatementOpen;
    [ObservableProperty] private PayStatementData? _currentPayStatement;

    /// <summary>
    /// Open flag of the adjustment dialog. Add and edit share the same dialog and fields.
    /// </summary>
    [ObservableProperty] private bool _isAddAdjustmentOpen;
    [ObservableProperty] private string _adjSelectedEmployee = string.Empty;
    /// <summary>
    /// The text "Deduction", in any case, submits a deduction; any other value submits a bonus.
    /// </summary>
    [ObservableProperty] private string _adjType = "Bonus";
    [ObservableProperty] private decimal? _adjAmount;
    [ObservableProperty] private DateTime? _adjEffectiveDate;
    [ObservableProperty] private string _adjReason = string.Empty;
    [ObservableProperty] private ObservableCollection<string> _adjEmployeeOptions = [];
    /// <summary>
    /// Controls the dropdown of name suggestions under the employee box.
    /// </summary>
    [ObservableProperty] private bool _isAdjEmployeeSuggestionsVisible;

    /// <summary>
    /// Cancels the pending debounced search. Each keystroke replaces it, and closing the dialog
    /// cancels it.
    /// </summary>
    private CancellationTokenSource? _adjEmployeeSearchCts;
    /// <summary>
    /// Set while a suggestion is being picked, so writing AdjSelectedEmployee does not start
    /// another search.
    /// </summary>
    private bool _suppressAdjEmployeeTextSearch;
    /// <summary>
    /// Null in add mode. EditAdjustment sets it so that SubmitAdjustmentAsync updates the
    /// adjustment instead of creating one.
    /// </summary>
    private Guid? _editingAdjustmentId;

    public PayrollViewModel(
        IPayrollService payrollService,
        ISettingsService settingsService,
        INotificationService notifications)
    {
        _payrollService = payrollService;
        _settingsService = settingsService;
        _notifications = notifications;
        // Started without awaiting, so the constructor returns before any data arrives.
        // InitializeAsync catches its own failures.
        _ = InitializeAsync();
    }

    public async Task RefreshAsync()
    {
        // Clears the guard so the whole load sequence runs again.
        _initialized = false;
        await InitializeAsync();
    }

    public async Task InitializeAsync()
    {
        // The flag is set before the first await, so a second call during loading returns at once.
        // It stays set even when loading fails, so only RefreshAsync retries.
        if (_initialized) return;
        _initialized = true;

        try
        {
            // Order matters here: EnsureRunAsync must set _currentRunId before the loaders run,
            // because each loader branches on it.
            await LoadCompanyCurrencyAsync();
            await EnsureRunAsync();
            await LoadAllForCurrentStateAsync();
        }
        catch (Exception ex)
        {
            Trace.TraceError(ex.ToString());
            _notifications.ShowError("Payroll", "Failed to load payroll data.");
        }
    }

    private async Task LoadCompanyCurrencyAsync()
    {
        try
        {
            var settings = await _settingsService.GetGeneralSettingsAsync();
            // The unit is derived from the normalized code, so the amount mask always matches the
            // code in use.
            CurrencyCode = Currency.NormalizeCode(settings?.Currency);
            CurrencyUnit = Currency.UnitFor(CurrencyCode);
        }
        catch (Exception ex)
        {
            Trace.TraceError(ex.ToString());
            // On failure, falls back to the same defaults as the field initializers.
            CurrencyCode = "EGP";
            CurrencyUnit = Currency.UnitFor(CurrencyCode);
        }
    }

    private async Task OnTabActivatedAsync(int tab)
    {
        // Tab changes are ignored until InitializeAsync has started.
        if (!_initialized) return;
        try
        {
            // Tab values outside 0 to 3 load nothing. Failures here are only traced and the user
            // gets no notification.
            switch (tab)
            {
                case 0: await LoadDashboardAsync(); break;
                case 1: await LoadRunLinesAsync(); break;
                case 2: await LoadAdjustmentsAsync(); break;
                case 3: await LoadReportsAsync(); break;
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError(ex.ToString());
        }
    }

    [RelayCommand]
    private void SwitchTab(object? p)
    {
        // Accepts a boxed int, or anything whose ToString parses as an int, such as a string
        // parameter "2" from XAML. Any other value leaves the tab unchanged.
        if (p is int i) ActiveTab = i;
        else if (int.TryParse(p?.ToString(), out var ii)) ActiveTab = ii;
    }

    private async Task EnsureRunAsync()
    {
        // The period is always today's month; no other month can be selected.
        _currentYear = DateTime.Today.Year;
        _currentMonth = DateTime.Today.Month;

        // Only the first page of 24 runs is searched for the current period. If no run there
        // matches, the period is treated as having no run.
        var runs = await _payrollService.GetRunsAsync(1, 24);
        var currentRun = runs?.Items.FirstOrDefault(r => r.PeriodYear == _currentYear && r.PeriodMonth == _currentMonth);

        if (currentRun is not null)
        {
            // HasPaidEntries is not reset on this path; LoadDashboardAsync recomputes it from the
            // rows.
            _currentRunId = currentRun.Id;
            CurrentRunStatus = currentRun.Status;
            UpdateActionAvailability();
            return;
        }

        // With no run, the status is Draft and nothing is paid. Reprocessing is therefore disabled
        // because it needs a run id, while adjustments stay enabled.
        _currentRunId = null;
        CurrentRunStatus = PayrollRunStatus.Draft;
        HasPaidEntries = false;
        UpdateActionAvailability();
    }

    private async Task LoadAllForCurrentStateAsync()
    {
        // The four loaders run concurrently. If any of them throws, WhenAll rethrows after all
        // have finished, and the seeding below is skipped.
        await Task.WhenAll(
            LoadDashboardAsync(),
            LoadRunLinesAsync(),
            LoadAdjustmentsAsync(),
            LoadReportsAsync());
        // Seeding runs after every load has finished, so the name index covers dashboard, run
        // line, breakdown and adjustment rows.
        SeedEmployeeSuggestionsFromLoadedRows();
    }

    private async Task LoadDashboardAsync()
    {
        // With no run, every figure is reset and the pager shows page 1 of 1 with no rows.
        if (!_currentRunId.HasValue)
        {
            HasPaidEntries = false;
            UpdateActionAvailability();
            TotalPayroll = 0;
            EmployeeCount = 0;
            TotalDeductions = 0;
            TotalAdditions = 0;
            _allDashboardRows.Clear();
            DashboardRows.Clear();
            DashboardCurrentPage = 1;
            DashboardTotalCount = 0;
            DashboardTotalPages = 1;
            BuildDashboardPageNumbers();
            return;
        }

        PayrollDashboardDto? dashboard;
        try
        {
            // Service errors become null, and the early return then leaves the previous totals and
            // rows on screen.
            dashboard = await _payrollService.GetDashboardAsync(_currentRunId, _currentYear, _currentMonth);
        }
        catch
        {
            dashboard = null;
        }
        if (dashboard is null) return;

        CurrentRunStatus = dashboard.RunStatus;
        // HasPaidEntries is checked over all rows. The explicit UpdateActionAvailability call also
        // covers the case where neither property changed value, because change handlers fire only
        // on an actual change.
        HasPaidEntries = dashboard.Rows.Any(r => r.Status == PayrollEntryStatus.Paid);
        UpdateActionAvailability();

        TotalPayroll = dashboard.TotalPayroll;
        EmployeeCount = dashboard.EmployeeCount;
        TotalDeductions = dashboard.TotalDeductions;
        TotalAdditions = dashboard.TotalAdditions;

        // Every row's pay date shows the period month as an abbreviated month and year in the
        // current culture.
        var periodLabel = new DateTime(_currentYear, _currentMonth, 1).ToString("MMM yyyy");

        _allDashboardRows.Clear();
        foreach (var r in dashboard.Rows)
        {
            var (initials, av) = AvatarFor(r.EmployeeName);
            var isPaid = r.Status == PayrollEntryStatus.Paid;
            // CanSendSalary is a snapshot taken when the row is built: true only for a Processed
            // run and an unpaid entry. It changes only on the next reload.
            _allDashboardRows.Add(new PayrollEmployeeRow
            {
                EmployeeGuid = r.EmployeeId,
                EmployeeName = r.EmployeeName,
                EmployeeId = r.EmployeeCode ?? string.Empty,
                Department = r.DepartmentName ?? string.Empty,
                BaseSalary = r.BaseSalary,
                Deductions = r.Deductions,
                NetPay = r.NetPay,
                Status = r.Status.ToString(),
                PayDate = periodLabel,
                Initials = initials,
                AvatarBg = av,
                CanSendSalary = CurrentRunStatus == PayrollRunStatus.Processed && !isPaid
            });
        }
        // SendSalaryCommand reads CanSendSalary from the new row objects, so the command must be
        // requeried after the rebuild.
        NotifyPayrollActionCommands();

        // Resetting to page 1 fires the change handler only if the page was different. The
        // explicit ApplyDashboardPage below makes sure the slice and pager reflect the new totals
        // either way.
        DashboardCurrentPage = 1;
        DashboardTotalCount = _allDashboardRows.Count;
        // For example, 23 rows over a page size of 10 gives 2.3, rounded up to 3 pages. With 0
        // rows the result is 0, which is then raised to 1.
        DashboardTotalPages = (int)Math.Ceiling(_allDashboardRows.Count / (double)DashboardPageSize);
        if (DashboardTotalPages < 1) DashboardTotalPages = 1;
        ApplyDashboardPage();
    }

    private async Task LoadRunLinesAsync()
    {
        // Without a run, this returns and PayrollRuns keeps whatever it held before.
        if (_currentRunId is null) return;
        // Requests the current runs page. The three nulls leave the remaining filter criteria
        // unset.
        var filter = new PayrollRunLinesFilterDto(
            RunsCurrentPage, RunsPageSize, null, null, null);

        var page = await _payrollService.GetRunLinesAsync(_currentRunId.Value, filter);
        if (page is null) return;

        // Rows are replaced, not merged. A missing bank number shows "--", and Status is left
        // blank for run lines.
        PayrollRuns.Clear();
        foreach (var line in page.Items)
        {
            var (initials, bg) = AvatarFor(line.EmployeeName);
            PayrollRuns.Add(new PayrollRunRow
            {
                RunId = _currentRunId.Value,
                EntryId = line.EntryId,
                EmployeeGuid = line.EmployeeId,
                EmployeeName = line.EmployeeName,
                JobTitle = line.JobTitle ?? string.Empty,
                EmployeeId = line.EmployeeCode ?? string.Empty,
                Department = line.DepartmentName ?? string.Empty,
                BaseSalary = line.BaseSalary,
                Additions = line.Additions,
                Deductions = line.Deductions,
                NetPay = line.NetPay,
                BankMask = line.BankAccountLastDigits ?? "--",
                Status = string.Empty,
                Initials = initials,
                AvatarBg = bg
            });
        }

        RunsTotalCount = page.TotalCount;
        // Same ceiling rule as the dashboard: 10 lines give 1 page, 11 give 2, and 0 is raised to
        // 1.
        RunsTotalPages = (int)Math.Ceiling(page.TotalCount / (double)RunsPageSize);
        if (RunsTotalPages < 1) RunsTotalPages = 1;
        BuildRunsPageNumbers();
    }

    private async Task LoadAdjustmentsAsync()
    {
        // Fetches up to the first 100 adjustments of the period, with no pager. This runs even
        // without a run, passing a null run id.
        var filter = new PayrollAdjustmentFilterDto(
            1, 100, _currentYear, _currentMonth, _currentRunId, null, null, null);

        var page = await _payrollService.GetAdjustmentsAsync(filter);
        // The summary comes from a separate call, so the totals cover all adjustments and not only
        // the 100 loaded.
        var summary = await _payrollService.GetAdjustmentSummaryAsync(_currentYear, _currentMonth, _currentRunId);

        Adjustments.Clear();
        // A null page shows an empty list rather than failing.
        foreach (var a in page?.Items ?? new List<PayrollAdjustmentDto>())
        {
            var (initials, bg) = AvatarFor(a.EmployeeName);
            Adjustments.Add(new AdjustmentRow
            {
                Id = a.Id,
                EmployeeGuid = a.EmployeeId,
                EmployeeName = a.EmployeeName,
                Type = a.AdjustmentType.ToString(),
                Amount = a.Amount,
                Date = a.EffectiveDate.ToDateTime(TimeOnly.MinValue),
                Reason = a.Reason,
                Initials = initials,
                AvatarBg = bg
            });
        }

        TotalBonuses = summary?.TotalBonuses ?? 0;
        AdjTotalDeductions = summary?.TotalDeductions ?? 0;
        ActiveAdjustments = summary?.ActiveAdjustmentsCount ?? 0;
    }

    private async Task LoadReportsAsync()
    {
        // With no run, the summary and allocation are zeroed and the donut is cleared. Trends are
        // still fetched because they span six months and are not tied to one run.
        if (!_currentRunId.HasValue)
        {
            ReportsTotalPayroll = 0;
            ReportsDeductions = 0;
            ReportsAdditions = 0;
            ReportsEmployeeCost = 0;
            AllocNetPay = 0;
            AllocDeductions = 0;
            AllocAdditions = 0;
            NetPayPercent = 0;
            BuildAllocationDonut();
            var fallbackTrends = await _payrollService.GetReportsTrendsAsync(6);
            MonthlyTrends.Clear();
            // An empty or null trend list, or all-zero gross pay, gives a maximum of 0 and
            // switches to sample bars.
            var maxFallback = fallbackTrends?.Count > 0 ? fallbackTrends.Max(x => x.GrossPay) : 0m;
            if (maxFallback <= 0)
            {
                AddSampleMonthlyTrends();
            }
            else
            {
                foreach (var t in fallbackTrends!)
                {
                    // Height is the share of the largest month. For example, 40,000 against a
                    // maximum of 80,000 gives 0.5; IsLight is false because it is not below 0.5.
                    var pct = (double)(t.GrossPay / maxFallback);
                    MonthlyTrends.Add(new MonthlyTrendBar
                    {
                        Month = t.MonthLabel,
                        Value = t.GrossPay,
                        HeightPercent = Math.Round(pct, 2),
                        IsLight = pct < 0.50
                    });
                }
            }
            BreakdownRows.Clear();
            BreakdownShown = 0;
            BreakdownTotal = 0;
            BreakdownTotalCount = 0;
            BreakdownTotalPages = 1;
            BuildBreakdownPageNumbers();
            return;
        }

        // The four report calls run one after another, and any null result falls back to zeros or
        // an empty list below.
        var summary = await _payrollService.GetReportsSummaryAsync(_currentYear, _currentMonth, _currentRunId);
        var trends = await _payrollService.GetReportsTrendsAsync(6);
        var alloc = await _payrollService.GetReportsAllocationAsync(_currentYear, _currentMonth, _currentRunId);
        var page = await _payrollService.GetReportsEmployeeBreakdownAsync(
            new PayrollReportEmployeeFilterDto(BreakdownCurrentPage, BreakdownPageSize, _currentYear, _currentMonth, _currentRunId, null));

        ReportsTotalPayroll = summary?.TotalPayroll ?? 0;
        ReportsDeductions = summary?.TotalDeductions ?? 0;
        ReportsAdditions = summary?.TotalAdditions ?? 0;
        ReportsEmployeeCost = summary?.TotalEmployeeCost ?? 0;

        AllocNetPay = alloc?.NetPay ?? 0;
        AllocDeductions = alloc?.Deductions ?? 0;
        AllocAdditions = alloc?.Additions ?? 0;
        NetPayPercent = alloc?.NetPayPercent ?? 0;
        BuildAllocationDonut();

        MonthlyTrends.Clear();
        var max = trends?.Count > 0 ? trends.Max(x => x.GrossPay) : 0m;
        if (max <= 0)
        {
            AddSampleMonthlyTrends();
        }
        else
        {
            foreach (var t in trends!)
            {
                var pct = (double)(t.GrossPay / max);
                MonthlyTrends.Add(new MonthlyTrendBar
                {
                    Month = t.MonthLabel,
                    Value = t.GrossPay,
                    HeightPercent = Math.Round(pct, 2),
                    IsLight = pct < 0.50
                });
            }
        }

        BreakdownRows.Clear();
        foreach (var r in page?.Items ?? new List<PayrollReportEmployeeRowDto>())
        {
            var (initials, bg) = AvatarFor(r.EmployeeName);
            // Rows carry the run id, with Guid.Empty when there is none, so OpenPayStatementAsync
            // can open statements from the reports tab.
            BreakdownRows.Add(new PayrollRunRow
            {
                RunId = _currentRunId ?? Guid.Empty,
                EmployeeGuid = r.EmployeeId,
                EmployeeName = r.EmployeeName,
                JobTitle = r.JobTitle ?? string.Empty,
                EmployeeId = r.EmployeeCode ?? string.Empty,
                BaseSalary = r.BaseSalary,
                Additions = r.Additions,
                Deductions = r.Deductions,
                NetPay = r.NetPay,
                Status = r.Status.ToString(),
                Initials = initials,
                AvatarBg = bg
            });
        }

        // BreakdownTotal and BreakdownTotalCount both hold the server-side total across all pages.
        BreakdownShown = BreakdownRows.Count;
        BreakdownTotal = page?.TotalCount ?? 0;
        BreakdownTotalCount = page?.TotalCount ?? 0;
        BreakdownTotalPages = (int)Math.Ceiling((page?.TotalCount ?? 0) / (double)BreakdownPageSize);
        if (BreakdownTotalPages < 1) BreakdownTotalPages = 1;
        BuildBreakdownPageNumbers();
    }

    /// <summary>Notional bar heights when there are no trend rows (mockup baseline).</summary>
    private void AddSampleMonthlyTrends()
    {
        // Six fixed heights ending at the current month. For example, i = 5 lands on the current
        // month at full height. Value is never set, so these bars carry no amount.
        double[] samplePct = [0.38, 0.55, 0.42, 0.68, 0.82, 1.0];
        var startDate = new DateTime(_currentYear, _currentMonth, 1).AddMonths(-5);
        for (var i = 0; i < samplePct.Length; i++)
        {
            var dt = startDate.AddMonths(i);
            MonthlyTrends.Add(new MonthlyTrendBar
            {
                Month = dt.ToString("MMM").ToUpperInvariant(),
                HeightPercent = samplePct[i],
                IsLight = samplePct[i] < 0.5
            });
        }
    }

    private void BuildAllocationDonut()
    {
        // Converted to double for the angle arithmetic.
        var net = (double)AllocNetPay;
        var ded = (double)AllocDeductions;
        var add = (double)AllocAdditions;
        var values = new[] { net, ded, add };
        var total = net + ded + add;
        var nonZeroCount = values.Count(v => v > 0);

        // With nothing positive to draw, all three geometries are cleared.
        if (total <= 0 || nonZeroCount == 0)
        {
            AllocNetPayGeometry = null;
            AllocDeductionsGeometry = null;
            AllocAdditionsGeometry = null;
            return;
        }

        // Only a single-segment run keeps the full-circle pie.
        var baseSweep = nonZeroCount > 1 ? 360d - (6d * nonZeroCount) : 360d;
        // Add a visible seam between slices and make small segments clearly visible.
        var sliceGapDeg = nonZeroCount > 1 ? 16d * nonZeroCount : 0d;
        // Trace with three nonzero values: baseSweep = 360 - 18 = 342, sliceGapDeg = 48,
        // availableSweep = 294. Each slice gets 16 + 294 × its share, so the sweeps total 342, and
        // six 3-degree offsets add 18 for a full 360. With two values the figures are 348, 32, 316
        // and 12, which again total 360.
        var availableSweep = Math.Max(0d, baseSweep - sliceGapDeg);
        var segmentGapOffset = nonZeroCount > 1 ? 16d : 0d;

        var geoms = new Geometry?[3];
        double cursor = 0;
        // Index i is kept aligned with values, so a zero value leaves its slot null and the
        // matching geometry property becomes null.
        for (var i = 0; i < 3; i++)
        {
            if (values[i] <= 0) continue;
            // Each slice gets a fixed 16 degrees plus its proportional share, so even a tiny value
            // stays visible.
            var sweep = nonZeroCount > 1 ? segmentGapOffset + ((availableSweep) * (values[i] / total)) : baseSweep;
            var angularOffset = nonZeroCount > 1 ? 3d : 0d;
            var start = cursor + angularOffset;
            var end = start + sweep;
            // The arc is centred at (90, 90) with radius 80, so it fits within 0 to 170 on both
            // axes.
            geoms[i] = BuildArcGeometry(90, 90, 80, start, end);
            cursor = end + angularOffset;
        }
        // Map onto the three donut brushes (net, deduction, addition).
        AllocNetPayGeometry = geoms[0];
        AllocDeductionsGeometry = geoms[1];
        AllocAdditionsGeometry = geoms[2];
    }

    private static Geometry? BuildArcGeometry(double cx, double cy, double r, double startDeg, double endDeg)
    {
        // Angles are measured in degrees clockwise from the top. For example, 0° gives (cx, cy -
        // r) and 90° gives (cx + r, cy), because screen y grows downward.
        Point PointAt(double deg)
        {
            var rad = deg * Math.PI / 180.0;
            return new Point(cx + r * Math.Sin(rad), cy - r * Math.Cos(rad));
        }

        var start = PointAt(startDeg);
        var end = PointAt(endDeg);
        // The figure is open and holds only the arc, so it describes a ring segment without radial
        // edges.
        var figure = new PathFigure { StartPoint = start, IsClosed = false };
        // Sweeps over 180 degrees set the large-arc flag; otherwise WPF would draw the shorter of
        // the two arcs between the same endpoints.
        figure.Segments.Add(new ArcSegment(
            point: end,
            size: new Size(r, r),
            rotationAngle: 0,
            isLargeArc: (endDeg - startDeg) > 180,
            sweepDirection: SweepDirection.Clockwise,
            isStroked: true));
        var g = new PathGeometry();
        g.Figures.Add(figure);
        // Freezing makes the geometry immutable, which lets WPF share it without tracking changes.
        g.Freeze();
        return g;
    }

    [RelayCommand(CanExecute = nameof(CanReprocessRun))]
    private async Task ReprocessCurrentRunAsync()
    {
        if (!_currentRunId.HasValue)
        {
            _notifications.ShowError("Payroll", "No payroll run is selected.");
            return;
        }
        // Repeats the CanExecute rule so that a direct invocation is refused too. The message
        // tells paid entries apart from a finalized or paid run.
        if (!CanReprocessRun)
        {
            _notifications.ShowError("Payroll", HasPaidEntries
                ? "Payroll cannot be reprocessed after salary payments have started."
                : "This payroll run is finalized or paid and cannot be reprocessed.");
            return;
        }

        try
        {
            // A null result counts as failure. On success every tab reloads, so the totals reflect
            // the reprocessed run.
            var result = await _payrollService.ProcessRunAsync(_currentRunId.Value);
            if (result is null)
            {
                _notifications.ShowError("Payroll", "Could not reprocess the payroll run.");
                return;
            }

            _notifications.ShowSuccess("Payroll", "Payroll run reprocessed with the latest timesheet data.");
            await LoadAllForCurrentStateAsync();
        }
        catch (Exception ex)
        {
            Trace.TraceError(ex.ToString());
            _notifications.ShowError("Payroll", "Failed to reprocess the payroll run.");
        }
    }

    private void UpdateActionAvailability()
    {
        // Reprocessing needs a run, no paid entries, and a status other than Finalized or Paid.
        // Adjustments follow the same rules except that no run is required.
        CanReprocessRun = _currentRunId.HasValue
            && !HasPaidEntries
            && CurrentRunStatus != PayrollRunStatus.Finalized
            && CurrentRunStatus != PayrollRunStatus.Paid;
        CanModifyAdjustments = !HasPaidEntries
            && CurrentRunStatus != PayrollRunStatus.Finalized
            && CurrentRunStatus != PayrollRunStatus.Paid;
        // CanReprocessRun is not linked to the command by attribute, so the command is told to
        // requery here.
        ReprocessCurrentRunCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Avatars pick one of these six brushes from a hash of the name.
    /// </summary>
    private static readonly Brush[] AvatarPalette =
    [
        FromHex("#4F46E5"), FromHex("#059669"), FromHex("#D97706"), FromHex("#DB2777"), FromHex("#7C3AED"), FromHex("#0891B2")
    ];

    private static Brush FromHex(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

    private static (string initials, Brush bg) AvatarFor(string name)
    {
        // Takes the first letter of the first two space-separated words, upper-cased. For example,
        // "mary ann smith" gives "MA".
        var initials = string.Concat((name ?? string.Empty)
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Take(2)
            .Select(s => char.ToUpper(s[0])));
        // string.GetHashCode is randomized per process in .NET Core, so a name keeps its colour
        // within one run of the app but may get another colour next time. A null or empty name
        // yields "?" initials.
        var bg = AvatarPalette[Math.Abs(name?.GetHashCode() ?? 0) % AvatarPalette.Length];
        return (string.IsNullOrEmpty(initials) ? "?" : initials, bg);
    }

    /// <summary>
    /// Only the whole part is spelled out and any fraction is dropped. For example, 1,234,567.89
    /// gives "ONE MILLION TWO HUNDRED THIRTY-FOUR THOUSAND FIVE HUNDRED SIXTY-SEVEN".
    /// </summary>
    private static string NumberToWords(decimal value)
    {
        // Keep it deterministic and lightweight. Supports up to millions.
        var floor = (long)Math.Floor(value);
        // Any value from 0 up to, but not including, 1 reads as "ZERO".
        if (floor == 0) return "ZERO";

        // Spells out 0 to 999. For example, 105 gives "ONE HUNDRED FIVE", 40 gives "FORTY" with no
        // hyphen, and 0 gives an empty string.
        string Triplet(long n)
        {
            string[] onesLocal = ["", "ONE", "TWO", "THREE", "FOUR", "FIVE", "SIX", "SEVEN", "EIGHT", "NINE", "TEN",
                "ELEVEN", "TWELVE", "THIRTEEN", "FOURTEEN", "FIFTEEN", "SIXTEEN", "SEVENTEEN", "EIGHTEEN", "NINETEEN"];
            string[] tensLocal = ["", "", "TWENTY", "THIRTY", "FORTY", "FIFTY", "SIXTY", "SEVENTY", "EIGHTY", "NINETY"];

            var s = string.Empty;
            if (n >= 100)
            {
                s += $"{onesLocal[n / 100]} HUNDRED ";
                n %= 100;
            }
            if (n >= 20)
            {
                s += $"{tensLocal[n / 10]}{((n % 10) > 0 ? "-" + onesLocal[n % 10] : string.Empty)}";
            }
            else if (n > 0)
            {
                s += onesLocal[n];
            }
            // Trim removes the trailing space left after "HUNDRED " when the remainder is 0, as in
            // 300.
            return s.Trim();
        }

        var parts = new List<string>();
        // Splits the number into million, thousand and unit groups from the top; each group is
        // spelled by Triplet and given its scale word.
        if (floor >= 1_000_000)
        {
            parts.Add($"{Triplet(floor / 1_000_000)} MILLION");
            floor %= 1_000_000;
        }
        if (floor >= 1_000)
        {
            parts.Add($"{Triplet(floor / 1_000)} THOUSAND");
            floor %= 1_000;
        }
        if (floor > 0)
        {
            parts.Add(Triplet(floor));
        }

        return string.Join(" ", parts);
    }

    [RelayCommand]
    private async Task OpenPayStatementAsync(object? param)
    {
        try
        {
            // Run-line and breakdown rows carry their own run id. Dashboard rows do not, so a run
            // row is built from the current run.
            PayrollRunRow? row = param as PayrollRunRow;
            if (row is null && param is PayrollEmployeeRow employeeRow && _currentRunId.HasValue)
                row = new PayrollRunRow { RunId = _currentRunId.Value, EmployeeGuid = employeeRow.EmployeeGuid };

            // Without both ids nothing happens and no message is shown.
            if (row is null || row.RunId == Guid.Empty || row.EmployeeGuid == Guid.Empty)
                return;

            var dto = await _payrollService.GetPayStatementAsync(row.RunId, row.EmployeeGuid);
            if (dto is null)
                return;

            // The payment date text is blank until a date exists, and the bank line falls back to
            // "Bank transfer". The amount in words uses the statement's own currency code rather
            // than CurrencyCode. For example, a net salary of 1500.75 gives "ONE THOUSAND FIVE
            // HUNDRED <code> ONLY".
            CurrentPayStatement = new PayStatementData
            {
                EmployeeName = dto.EmployeeName,
                JobTitle = dto.JobTitle ?? string.Empty,
                EmployeeId = dto.EmployeeCode ?? string.Empty,
                Department = dto.DepartmentName ?? string.Empty,
                BankMask = dto.PaymentMethodSummary ?? "Bank transfer",
                PaymentDate = dto.PaymentDate.HasValue ? $"Date: {dto.PaymentDate:MMM dd, yyyy}" : string.Empty,
                SalarySlipMonth = $"SALARY SLIP - {new DateTime(dto.PeriodYear, dto.PeriodMonth, 1):MMMM yyyy}".ToUpperInvariant(),
                Earnings = new ObservableCollection<EarningLine>(
                    dto.Earnings.Select(x => new EarningLine
                    {
                        Label = x.Label,
                        SubLabel = x.SubLabel ?? string.Empty,
                        Amount = x.Amount,
                        IsMuted = x.IsMuted
                    })),
                Deductions = new ObservableCollection<DeductionLine>(
                    dto.Deductions.Select(x => new DeductionLine
                    {
                        Label = x.Label,
                        SubLabel = x.SubLabel ?? string.Empty,
                        Amount = x.Amount,
                        IsMuted = x.IsMuted
                    })),
                TotalEarnings = dto.TotalEarnings,
                TotalDeductions = dto.TotalDeductions,
                NetSalary = dto.NetSalary,
                NetSalaryInWords = $"{NumberToWords(dto.NetSalary)} {Currency.NormalizeCode(dto.Currency)} ONLY"
            };

            // The dialog opens only after the statement data is complete.
            IsPayStatementOpen = true;
        }
        catch (Exception ex)
        {
            Trace.TraceError(ex.ToString());
            _notifications.ShowError("Payroll", "Failed to open pay statement.");
        }
    }

    [RelayCommand]
    private void ClosePayStatement()
    {
        IsPayStatementOpen = false;
    }

    /// <summary>
    /// Only dashboard rows can be sent, and only when their snapshot flag allows it. A null or
    /// other parameter returns false.
    /// </summary>
    private bool CanSendSalaryToRow(object? param)
    {
        if (param is not PayrollEmployeeRow row)
            return false;

        return row.CanSendSalary;
    }

    [RelayCommand(CanExecute = nameof(CanSendSalaryToRow))]
    private async Task SendSalaryAsync(object? param)
    {
        // The checks below are repeated because the row flag is a snapshot from the last load. The
        // Paid check compares the status text with the enum name, ignoring case.
        if (param is not PayrollEmployeeRow row)
            return;

        if (_currentRunId is null)
        {
            _notifications.ShowError("Payroll", "No payroll run is selected.");
            return;
        }

        if (CurrentRunStatus != PayrollRunStatus.Processed)
        {
            _notifications.ShowError("Payroll", "Payroll must be processed before sending salary.");
            return;
        }

        if (string.Equals(row.Status, PayrollEntryStatus.Paid.ToString(), StringComparison.OrdinalIgnoreCase))
        {
            _notifications.ShowWarning("Payroll", $"Salary has already been sent to {row.EmployeeName}.");
            return;
        }

        // A modal prompt that blocks until answered. C2 formats the amount with the current
        // culture's currency symbol, independent of CurrencyCode.
        var confirm = MessageBox.Show(
            $"Send salary of {row.NetPay:C2} to {row.EmployeeName}?",
            "Send Salary",
            MessageBoxButton.YesNo,
            MessageBoxImage.Question);

        if (confirm != MessageBoxResult.Yes)
            return;

        try
        {
            // A null result counts as failure. On success the reload rebuilds the rows, so the
            // paid row loses CanSendSalary and HasPaidEntries locks reprocessing and adjustments.
            var result = await _payrollService.SendSalaryAsync(_currentRunId.Value, row.EmployeeGuid);
            if (result is null)
            {
                _notifications.ShowError("Payroll", $"Could not send salary to {row.EmployeeName}.");
                return;
            }

            _notifications.ShowSuccess(
                "Salary Sent",
                $"Salary has been sent to {result.EmployeeName}.");

            await LoadAllForCurrentStateAsync();
        }
        catch (Exception ex)
        {
            Trace.TraceError(ex.ToString());
            _notifications.ShowError("Payroll", $"Failed to send salary to {row.EmployeeName}.");
        }
    }

    [RelayCommand(CanExecute = nameof(CanModifyAdjustments))]
    private void OpenAddAdjustment()
    {
        // Resets the dialog to add mode with today's date and an empty employee box.
        _editingAdjustmentId = null;
        IsAddAdjustmentOpen = true;
        AdjType = "Bonus";
        AdjAmount = null;
        AdjEffectiveDate = DateTime.Today;
        AdjReason = string.Empty;
        // Seeds the name index before the employee box is cleared, so the index is current when
        // suggestions are built.
        SeedEmployeeSuggestionsFromLoadedRows();
        AdjSelectedEmployee = string.Empty;
        // An empty query fills the options with every seeded name but keeps the dropdown hidden.
        ApplyLocalEmployeeSuggestionFilter(string.Empty);
        IsAdjEmployeeSuggestionsVisible = false;
    }

    [RelayCommand]
    private void CloseAddAdjustment()
    {
        // Cancels the pending debounced search so it cannot reopen suggestions after the dialog
        // closes.
        _adjEmployeeSearchCts?.Cancel();
        IsAdjEmployeeSuggestionsVisible = false;
        IsAddAdjustmentOpen = false;
    }

    [RelayCommand]
    private void SelectAdjEmployeeSuggestion(string? employeeName)
    {
        if (string.IsNullOrWhiteSpace(employeeName))
            return;
        // The flag wraps the assignment only, so the change handler skips the search for the
        // picked name.
        _suppressAdjEmployeeTextSearch = true;
        AdjSelectedEmployee = employeeName;
        _suppressAdjEmployeeTextSearch = false;
        IsAdjEmployeeSuggestionsVisible = false;
    }

    [RelayCommand]
    private void SetAdjType(string? t)
    {
        if (!string.IsNullOrWhiteSpace(t))
            AdjType = t;
    }

    [RelayCommand]
    private async Task SubmitAdjustmentAsync()
    {
        try
        {
            // This command has no CanExecute, so the lock is checked here.
            if (!CanModifyAdjustments)
            {
                _notifications.ShowError("Payroll", "Adjustments are locked after salary payments have started.");
                return;
            }

            // The amount must be above zero; whether it is added or deducted comes from the type,
            // not the sign.
            if (string.IsNullOrWhiteSpace(AdjSelectedEmployee) || !AdjAmount.HasValue || AdjAmount.Value <= 0 )
            {
                _notifications.ShowWarning("Payroll", "Employee and positive amount are required.");
                return;
            }

            // Resolves the trimmed name by exact case-insensitive match. If that fails, a service
            // search of at least two characters is merged into the index and the lookup is tried
            // again, so a partial name succeeds only if a result has exactly that full name.
            if (!_employeeNameIndex.TryGetValue(AdjSelectedEmployee.Trim(), out var employeeId))
            {
                await MergePayrollEmployeeSearchIntoIndexAsync(AdjSelectedEmployee.Trim());
                if (!_employeeNameIndex.TryGetValue(AdjSelectedEmployee.Trim(), out employeeId))
                {
                    _notifications.ShowWarning("Payroll", "Please select a valid employee name.");
                    return;
                }
            }

            // Any type text other than "Deduction" submits a bonus.
            var adjustmentType = string.Equals(AdjType, "Deduction", StringComparison.OrdinalIgnoreCase)
                ? PayrollAdjustmentType.Deduction
                : PayrollAdjustmentType.Bonus;

            // The update DTO carries no employee id, so in edit mode the resolved id is only
            // checked, and the adjustment keeps its employee.
            if (_editingAdjustmentId.HasValue)
            {
                // A blank reason is sent as "-", and a missing date as today.
                var updateDto = new UpdatePayrollAdjustmentDto(
                    PayrollRunId: _currentRunId,
                    AdjustmentType: adjustmentType,
                    Amount: AdjAmount.Value,
                    EffectiveDate: DateOnly.FromDateTime(AdjEffectiveDate ?? DateTime.Today),
                    Reason: string.IsNullOrWhiteSpace(AdjReason) ? "-" : AdjReason.Trim());
                await _payrollService.UpdateAdjustmentAsync(_editingAdjustmentId.Value, updateDto);
            }
            else
            {
                var dto = new CreatePayrollAdjustmentDto(
                    EmployeeId: employeeId,
                    PayrollRunId: _currentRunId,
                    AdjustmentType: adjustmentType,
                    Amount: AdjAmount.Value,
                    EffectiveDate: DateOnly.FromDateTime(AdjEffectiveDate ?? DateTime.Today),
                    Reason: string.IsNullOrWhiteSpace(AdjReason) ? "-" : AdjReason.Trim());

                await _payrollService.CreateAdjustmentAsync(dto);
            }
            // The dialog closes before the refresh, which may reprocess the run before reloading.
            IsAddAdjustmentOpen = false;
            IsAdjEmployeeSuggestionsVisible = false;
            _notifications.ShowSuccess("Payroll", "Adjustment saved.");
            await RefreshAfterAdjustmentMutationAsync();
        }
        catch (Exception ex)
        {
            Trace.TraceError(ex.ToString());
            _notifications.ShowError("Payroll", "Failed to save adjustment.");
        }
    }

    [RelayCommand(CanExecute = nameof(CanModifyAdjustments))]
    private async Task DeleteAdjustmentAsync(AdjustmentRow row)
    {
        if (row is null)
            return;

        try
        {
            // Deletes immediately, then reprocesses the run if allowed and reloads every tab.
            await _payrollService.DeleteAdjustmentAsync(row.Id);
            _notifications.ShowSuccess("Payroll", "Adjustment deleted.");
            await RefreshAfterAdjustmentMutationAsync();
        }
        catch (Exception ex)
        {
            Trace.TraceError(ex.ToString());
            _notifications.ShowError("Payroll", "Failed to delete adjustment.");
        }
    }

    [RelayCommand(CanExecute = nameof(CanModifyAdjustments))]
    private void EditAdjustment(AdjustmentRow row)
    {
        if (row == null) return;
        // Switches the dialog to edit mode for this adjustment.
        _editingAdjustmentId = row.Id;
        IsAddAdjustmentOpen = true;
        // Row.Type holds the enum name, so "Deduction" and "Bonus" map back to the same type on
        // submit.
        AdjType = row.Type;
        AdjAmount = row.Amount;
        AdjEffectiveDate = row.Date;
        AdjReason = row.Reason;
        SeedEmployeeSuggestionsFromLoadedRows();
        // The dialog is already open, so this assignment starts a debounced service search for the
        // name. The local filter below fills the options, and the next line hides the dropdown.
        AdjSelectedEmployee = row.EmployeeName;
        ApplyLocalEmployeeSuggestionFilter(row.EmployeeName);
        IsAdjEmployeeSuggestionsVisible = false;
    }

    // Copies one page out of the full dataset into the bound collection.
    private void ApplyDashboardPage()
    {
        DashboardRows.Clear();
        // For example, page 3 skips 20 rows and shows rows 21 to 30.
        var skip = (DashboardCurrentPage - 1) * DashboardPageSize;
        foreach (var row in _allDashboardRows.Skip(skip).Take(DashboardPageSize))
            DashboardRows.Add(row);
        BuildDashboardPageNumbers();
    }

    [RelayCommand(CanExecute = nameof(CanGoPrevDashboard))]
    private void PreviousDashboardPage()
    {
        // The bounds are checked again in case the command runs without consulting CanExecute.
        if (DashboardCurrentPage > 1)
        {
            DashboardCurrentPage--;
        }
    }

    private bool CanGoPrevDashboard() => DashboardCurrentPage > 1;

    [RelayCommand(CanExecute = nameof(CanGoNextDashboard))]
    private void NextDashboardPage()
    {
        if (DashboardCurrentPage < DashboardTotalPages)
        {
            DashboardCurrentPage++;
        }
    }

    private bool CanGoNextDashboard() => DashboardCurrentPage < DashboardTotalPages;

    [RelayCommand]
    private void GoToDashboardPage(object? param)
    {
        // Only int parameters within range change the page. Anything else, including null, is
        // ignored.
        if (param is int page && page >= 1 && page <= DashboardTotalPages)
        {
            DashboardCurrentPage = page;
        }
    }

    /// <summary>True when the run belongs to the current period.</summary>
    private bool RunIsInCurrentPeriod(PayrollRunListDto r)
        => r.PeriodYear == _currentYear && r.PeriodMonth == _currentMonth;

    /// <summary>
    /// Shows a window of up to three page numbers starting one before the current page, followed by
    /// a single trailing ellipsis entry when more pages follow. There is never a leading ellipsis.
    /// </summary>
    private void BuildDashboardPageNumbers()
    {
        DashboardPageNumbers.Clear();

        // For example, page 5 of 9 gives 4, 5, 6 and an ellipsis. Page 9 of 9 gives start 8 and
        // end 9, so 8 and 9 with no ellipsis.
        var start = Math.Max(1, DashboardCurrentPage - 1);
        var end = Math.Min(DashboardTotalPages, start + 2);

        for (var i = start; i <= end; i++)
            DashboardPageNumbers.Add(new PageItem(i, i == DashboardCurrentPage));

        // The ellipsis entry has a null page number and is never marked current.
        if (DashboardTotalPages > end)
            DashboardPageNumbers.Add(new PageItem(null, false));

        // Previous and Next depend on the current page. This method runs after every dashboard
        // page change, so the requery happens here.
        PreviousDashboardPageCommand.NotifyCanExecuteChanged();
        NextDashboardPageCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// The breakdown pager works like the dashboard pager, except that each page change reloads the
    /// reports tab from the service.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanGoPrevBreakdown))]
    private void PreviousBreakdownPage()
    {
        if (BreakdownCurrentPage > 1)
        {
            BreakdownCurrentPage--;
        }
    }

    private bool CanGoPrevBreakdown() => BreakdownCurrentPage > 1;

    [RelayCommand(CanExecute = nameof(CanGoNextBreakdown))]
    private void NextBreakdownPage()
    {
        if (BreakdownCurrentPage < BreakdownTotalPages)
        {
            BreakdownCurrentPage++;
        }
    }

    private bool CanGoNextBreakdown() => BreakdownCurrentPage < BreakdownTotalPages;

    [RelayCommand]
    private void GoToBreakdownPage(object? param)
    {
        if (param is int page && page >= 1 && page <= BreakdownTotalPages)
        {
            BreakdownCurrentPage = page;
        }
    }

    /// <summary>
    /// Uses the same three-number window and trailing ellipsis as the dashboard pager.
    /// </summary>
    private void BuildBreakdownPageNumbers()
    {
        BreakdownPageNumbers.Clear();

        var start = Math.Max(1, BreakdownCurrentPage - 1);
        var end = Math.Min(BreakdownTotalPages, start + 2);

        for (var i = start; i <= end; i++)
            BreakdownPageNumbers.Add(new PageItem(i, i == BreakdownCurrentPage));

        if (BreakdownTotalPages > end)
            BreakdownPageNumbers.Add(new PageItem(null, false));

        PreviousBreakdownPageCommand.NotifyCanExecuteChanged();
        NextBreakdownPageCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// The run-lines pager also works like the dashboard's; each page change fetches that page of
    /// lines from the service.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanGoPrevRuns))]
    private void PreviousRunsPage()
    {
        if (RunsCurrentPage > 1)
        {
            RunsCurrentPage--;
        }
    }

    private bool CanGoPrevRuns() => RunsCurrentPage > 1;

    [RelayCommand(CanExecute = nameof(CanGoNextRuns))]
    private void NextRunsPage()
    {
        if (RunsCurrentPage < RunsTotalPages)
        {
            RunsCurrentPage++;
        }
    }

    private bool CanGoNextRuns() => RunsCurrentPage < RunsTotalPages;

    [RelayCommand]
    private void GoToRunsPage(object? param)
    {
        if (param is int page && page >= 1 && page <= RunsTotalPages)
        {
            RunsCurrentPage = page;
        }
    }

    /// <summary>
    /// Uses the same three-number window, built after each run-lines load.
    /// </summary>
    private void BuildRunsPageNumbers()
    {
        RunsPageNumbers.Clear();

        var start = Math.Max(1, RunsCurrentPage - 1);
        var end = Math.Min(RunsTotalPages, start + 2);

        for (var i = start; i <= end; i++)
            RunsPageNumbers.Add(new PageItem(i, i == RunsCurrentPage));

        if (RunsTotalPages > end)
            RunsPageNumbers.Add(new PageItem(null, false));

        PreviousRunsPageCommand.NotifyCanExecuteChanged();
        NextRunsPageCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Brings every tab up to date after an adjustment is saved or deleted.
    /// </summary>
    private async Task RefreshAfterAdjustmentMutationAsync()
    {
        if (_currentRunId.HasValue && CanReprocessRun)
        {
            // Reprocesses the run first so the totals include the changed adjustment. This is
            // skipped when there is no run or reprocessing is locked, and the result is not
            // checked.
            await _payrollService.ProcessRunAsync(_currentRunId.Value);
        }
        // Unlike LoadAllForCurrentStateAsync, this does not reseed, so the name index keeps its
        // earlier entries.
        await Task.WhenAll(
            LoadDashboardAsync(),
            LoadRunLinesAsync(),
            LoadAdjustmentsAsync(),
            LoadReportsAsync());
    }

    /// <summary>
    /// These commands' CanExecute reads row flags or CanModifyAdjustments, so they are requeried
    /// together.
    /// </summary>
    private void NotifyPayrollActionCommands()
    {
        SendSalaryCommand.NotifyCanExecuteChanged();
        OpenAddAdjustmentCommand.NotifyCanExecuteChanged();
        EditAdjustmentCommand.NotifyCanExecuteChanged();
        DeleteAdjustmentCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// A status change can lock or unlock reprocessing and adjustments.
    /// </summary>
    partial void OnCurrentRunStatusChanged(PayrollRunStatus value)
    {
        UpdateActionAvailability();
        NotifyPayrollActionCommands();
    }

    partial void OnHasPaidEntriesChanged(bool value)
    {
        UpdateActionAvailability();
        NotifyPayrollActionCommands();
    }

    partial void OnCanModifyAdjustmentsChanged(bool value) => NotifyPayrollActionCommands();

    /// <summary>
    /// The load is started without awaiting; OnTabActivatedAsync traces its own failures.
    /// </summary>
    partial void OnActiveTabChanged(int value) => _ = OnTabActivatedAsync(value);

    /// <summary>
    /// Page changes only re-slice the rows already loaded.
    /// </summary>
    partial void OnDashboardCurrentPageChanged(int value)
    {
        ApplyDashboardPage();
    }

    /// <summary>
    /// Fetches the newly selected page of run lines from the service without awaiting.
    /// </summary>
    partial void OnRunsCurrentPageChanged(int value) => _ = LoadRunLinesAsync();

    /// <summary>
    /// Reloads the whole reports tab for the newly selected breakdown page.
    /// </summary>
    partial void OnBreakdownCurrentPageChanged(int value) => _ = LoadReportsAsync();

    /// <summary>
    /// However the dialog closes, the pending search is cancelled and the suggestions are hidden.
    /// </summary>
    partial void OnIsAddAdjustmentOpenChanged(bool value)
    {
        if (!value)
        {
            _adjEmployeeSearchCts?.Cancel();
            IsAdjEmployeeSuggestionsVisible = false;
        }
    }

    /// <summary>
    /// Only edits made while the dialog is open, and not through a picked suggestion, start a
    /// search.
    /// </summary>
    partial void OnAdjSelectedEmployeeChanged(string value)
    {
        if (_suppressAdjEmployeeTextSearch)
            return;
        if (!IsAddAdjustmentOpen)
            return;
        _ = DebouncedEmployeeSearchForAdjustmentAsync(value);
    }

    /// <summary>
    /// Debounces typing: each call cancels the previous wait, so only a call whose 350 ms delay
    /// completes goes on. For example, three keystrokes 100 ms apart result in a single search 350
    /// ms after the last one.
    /// </summary>
    private async Task DebouncedEmployeeSearchForAdjustmentAsync(string? value)
    {
        // The old source is cancelled before it is disposed, so its pending delay ends with
        // OperationCanceledException.
        _adjEmployeeSearchCts?.Cancel();
        _adjEmployeeSearchCts?.Dispose();
        var cts = new CancellationTokenSource();
        _adjEmployeeSearchCts = cts;
        try
        {
            await Task.Delay(350, cts.Token);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        if (!IsAddAdjustmentOpen)
            return;

        // Under two characters, seeded names are filtered locally instead of querying the service.
        var q = (value ?? string.Empty).Trim();
        if (q.Length < 2)
        {
            ApplyLocalEmployeeSuggestionFilter(value ?? string.Empty);
            return;
        }

        try
        {
            var matches = await _payrollService.SearchEmployeesAsync(q, 30) ?? [];
            // Drops the results if a newer keystroke cancelled this search while the service call
            // was running.
            if (cts.Token.IsCancellationRequested) return;

            AdjEmployeeOptions.Clear();
            foreach (var m in matches)
            {
                if (string.IsNullOrWhiteSpace(m.FullName)) continue;
                // Search results are added to the name index, so submitting a picked name resolves
                // to its id.
                _employeeNameIndex[m.FullName] = m.Id;
                AdjEmployeeOptions.Add(m.FullName);
            }

            IsAdjEmployeeSuggestionsVisible = AdjEmployeeOptions.Count > 0;
        }
        catch (Exception ex)
        {
            Trace.TraceError(ex.ToString());
        }
    }

    /// <summary>
    /// Used by submit to resolve a name that is not yet indexed. It needs the same two-character
    /// minimum, changes no UI, and lets exceptions reach SubmitAdjustmentAsync's handler.
    /// </summary>
    private async Task MergePayrollEmployeeSearchIntoIndexAsync(string query)
    {
        if (string.IsNullOrWhiteSpace(query) || query.Trim().Length < 2)
            return;

        var matches = await _payrollService.SearchEmployeesAsync(query.Trim(), 30) ?? [];
        foreach (var m in matches.Where(x => !string.IsNullOrWhiteSpace(x.FullName)))
            _employeeNameIndex[m.FullName] = m.Id;
    }

    /// <summary>
    /// Matches seeded names by case-insensitive substring.
    /// </summary>
    private void ApplyLocalEmployeeSuggestionFilter(string query)
    {
        var q = (query ?? string.Empty).Trim();
        AdjEmployeeOptions.Clear();
        foreach (var name in _seedEmployeeOrder)
        {
            if (q.Length == 0 || name.Contains(q, StringComparison.OrdinalIgnoreCase))
                AdjEmployeeOptions.Add(name);
        }

        // An empty query fills the options with every name but keeps the dropdown hidden.
        IsAdjEmployeeSuggestionsVisible = q.Length > 0 && AdjEmployeeOptions.Count > 0;
    }

    /// <summary>
    /// Rebuilds the index from scratch, dropping names that came only from searches. The sources
    /// are all dashboard rows, then the current run-lines page, the current breakdown page and the
    /// loaded adjustments.
    /// </summary>
    private void SeedEmployeeSuggestionsFromLoadedRows()
    {
        // The first occurrence of a name fixes its place in the order, and later rows with the
        // same name overwrite its id.
        _employeeNameIndex.Clear();
        _seedEmployeeOrder.Clear();

        foreach (var r in _allDashboardRows)
            RegisterEmployee(r.EmployeeName, r.EmployeeGuid);
        foreach (PayrollRunRow r in PayrollRuns)
            RegisterEmployee(r.EmployeeName, r.EmployeeGuid);
        foreach (PayrollRunRow r in BreakdownRows)
            RegisterEmployee(r.EmployeeName, r.EmployeeGuid);

        foreach (AdjustmentRow r in Adjustments)
            RegisterEmployee(r.EmployeeName, r.EmployeeGuid);
    }

    /// <summary>
    /// Rows with an empty id or a blank name are skipped.
    /// </summary>
    private void RegisterEmployee(string name, Guid id)
    {
        if (id == Guid.Empty || string.IsNullOrWhiteSpace(name))
            return;
        _employeeNameIndex[name] = id;
        // This check is case-sensitive while the index ignores case, so names that differ only in
        // case get two list entries but share one index key.
        if (!_seedEmployeeOrder.Contains(name))
            _seedEmployeeOrder.Add(name);
    }

}
