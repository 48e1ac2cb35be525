/*
 * Fetches a leave-report summary for the selected period from the leave service and turns it into
 * bindable totals, per-department bar ratios and per-type percentage shares. Changing the selected
 * period starts a reload. RefreshLocalized rebuilds the period labels from application resources
 * and restores the previous choice by its enum value. ReportEmployees is cleared on each load but
 * never filled here.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using HRSystem.Client.Services;

namespace HRSystem.Client.ViewModels.Pages.Leaves;

public partial class LeavesReportsViewModel : ObservableObject
{
    private readonly ILeaveService _leaveService;

    public ObservableCollection<FilterOption<LeaveReportPeriodFilter>> ReportsPeriodOptions { get; } = new();

    /// <summary>
    /// Reads a string from the WPF application resources. If the entry is missing or is not a
    /// string, the key itself is returned.
    /// </summary>
    private static string Res(string key) =>
        System.Windows.Application.Current.Resources[key] as string ?? key;

    [ObservableProperty] private int _reportsTotalLeaveDays;
    [ObservableProperty] private string _reportsTotalChange = "—";
    [ObservableProperty] private bool _reportsTotalIsPositive = true;
    /// <summary>
    /// Also raises a change for LocalizedMostUsedType, so the translated label follows the raw type
    /// name.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LocalizedMostUsedType))]
    private string _reportsMostUsedType = "—";
    [ObservableProperty] private double _reportsMostUsedPct;
    [ObservableProperty] private int _reportsUnpaidCount;
    [ObservableProperty] private string _reportsSearch = "";
    [ObservableProperty] private FilterOption<LeaveReportPeriodFilter>? _selectedReportsPeriodFilter;

    public ObservableCollection<DeptLeaveEntry>   DeptLeaveData     { get; } = new();
    public ObservableCollection<ReportEmployeeRow> ReportEmployees   { get; } = new();
    public ObservableCollection<DistributionItem>  DistributionData  { get; } = new();

    partial void OnSelectedReportsPeriodFilterChanged(FilterOption<LeaveReportPeriodFilter>? value)
    {
        // The returned task is discarded, so the setter does not wait for the reload to finish.
        _ = LoadAsync();
    }

    public LeavesReportsViewModel(ILeaveService leaveService)
    {
        _leaveService = leaveService;
        BuildPeriodOptions();
        // Assigns the backing field rather than the property, so the change handler and LoadAsync
        // do not run during construction.
        _selectedReportsPeriodFilter = ReportsPeriodOptions[0];
    }

    /// <summary>
    /// Maps both short and long English type names to resource labels. Any other value, including
    /// the "—" placeholder, passes through unchanged.
    /// </summary>
    public string? LocalizedMostUsedType => ReportsMostUsedType switch
    {
        "Annual" or "Annual Leave" => Res("Leave_RadioAnnual"),
        "Sick"   or "Sick Leave"   => Res("Leave_RadioSick"),
        "Personal" or "Personal Leave" => Res("Leave_RadioPersonal"),
        _ => ReportsMostUsedType,
    };

    /// <summary>
    /// The order matters: index 0 (FullYear) is the default used by the constructor and by
    /// FindOption's fallback.
    /// </summary>
    private void BuildPeriodOptions()
    {
        ReportsPeriodOptions.Clear();
        ReportsPeriodOptions.Add(new FilterOption<LeaveReportPeriodFilter>(Res("Leave_FilterPeriod"), LeaveReportPeriodFilter.FullYear));
        ReportsPeriodOptions.Add(new FilterOption<LeaveReportPeriodFilter>(Res("Leave_FilterThisMonth"), LeaveReportPeriodFilter.ThisMonth));
        ReportsPeriodOptions.Add(new FilterOption<LeaveReportPeriodFilter>(Res("Leave_FilterLastMonth"), LeaveReportPeriodFilter.LastMonth));
        ReportsPeriodOptions.Add(new FilterOption<LeaveReportPeriodFilter>(Res("Leave_FilterThisQuarter"), LeaveReportPeriodFilter.ThisQuarter));
    }

    public void RefreshLocalized()
    {
        // Remembers the selection by enum value, because rebuilding the list replaces the option
        // objects.
        var prev = SelectedReportsPeriodFilter?.Value ?? LeaveReportPeriodFilter.FullYear;
        BuildPeriodOptions();
        SelectedReportsPeriodFilter = FindOption(prev);
        // The label depends on resources rather than on data, so the change is raised explicitly.
        OnPropertyChanged(nameof(LocalizedMostUsedType));
    }

    private FilterOption<LeaveReportPeriodFilter>? FindOption(LeaveReportPeriodFilter value)
    {
        foreach (var o in ReportsPeriodOptions)
            if (o.Value == value) return o;
        // Falls back to the first option when the value is absent. The result is null only if the
        // list is empty.
        return ReportsPeriodOptions.Count > 0 ? ReportsPeriodOptions[0] : null;
    }

    public async Task LoadAsync(CancellationToken cancellationToken = default)
    {
        var (start, end) = LeaveReportDateRangeHelper.GetRange(SelectedReportsPeriodFilter?.Value ?? LeaveReportPeriodFilter.FullYear);
        var dto = await _leaveService.GetReportsSummaryAsync(start, end);
        // A null summary leaves all previous values and collections as they were.
        if (dto is null)
            return;

        ReportsTotalLeaveDays = dto.TotalLeaveDays;
        ReportsMostUsedType    = dto.MostUsedLeaveType;
        ReportsMostUsedPct     = dto.MostUsedRatio;
        ReportsUnpaidCount     = dto.UnpaidOrRejectedCount;
        ReportsTotalChange     = "—";
        ReportsTotalIsPositive = true;
        DeptLeaveData.Clear();
        // An empty list uses 1 so Max is never called on nothing. The zero check handles the case
        // where every department has zero days. Ratios are relative to the busiest department: 10
        // and 4 days give 1.0 and 0.4.
        var maxDays = dto.ByDepartment.Count == 0 ? 1 : dto.ByDepartment.Max(x => x.Days);
        foreach (var row in dto.ByDepartment.OrderByDescending(x => x.Days))
            DeptLeaveData.Add(new DeptLeaveEntry(row.DepartmentName, row.Days, maxDays == 0 ? 0 : (double)row.Days / maxDays));

        DistributionData.Clear();
        var totalForPct = dto.Distribution.Sum(x => x.Days);
        foreach (var d in dto.Distribution)
        {
            // Each share is rounded on its own, so the shares need not sum to 100. Three types of
            // 1 day each give 33 apiece, for a total of 99.
            int pct = totalForPct == 0 ? 0 : (int)Math.Round(100.0 * d.Days / totalForPct);
            DistributionData.Add(new DistributionItem(d.LeaveType, LeaveDistributionColorHelper.ColorForLeaveTypeName(d.LeaveType), pct));
        }

        ReportEmployees.Clear();
    }
}

/// <summary>
/// Ratio is Days divided by the largest department's Days, or 0 when that maximum is zero.
/// </summary>
public record DeptLeaveEntry(string Dept, int Days, double Ratio);
public record ReportEmployeeRow(string Name, string JobTitle, int TotalDays, int AnnualDays, int SickDays, string RemainingBal, bool IsOverdrawn, string Initials);
/// <summary>
/// Pct is a whole-number percentage of the total distribution days.
/// </summary>
public record DistributionItem(string LeaveType, string Color, int Pct);
