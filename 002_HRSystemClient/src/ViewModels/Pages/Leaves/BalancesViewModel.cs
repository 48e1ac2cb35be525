/*
 * Drives a paged, filtered table of leave balances plus a CSV export of the same filter. The
 * search text, selected department and current page are observable properties, and their change
 * hooks all end up in LoadAsync. A search or department change resets to page 1, and that page
 * change triggers the load; if the page is already 1, the load is started directly. LoadAsync
 * fills the department list once, builds a filter from the current state, queries the leave
 * service and drops any response that a newer call has overtaken, using a version counter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Leaves;
using HRSystem.Client.Models;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Navigation;
using HRSystem.Client.ViewModels.Pages.Attendance;
using WpfApplication = System.Windows.Application;

namespace HRSystem.Client.ViewModels.Pages.Leaves;

public partial class BalancesViewModel : ObservableObject
{
    private readonly ILeaveService _leaveService;
    private readonly ICsvExportService _csvExport;
    private readonly INotificationService _notifications;
    private readonly IEmployeeService _employeeService;

    /// <summary>
    /// Used for both the query size and the page count, so 23 matching rows give pages of 10, 10
    /// and 3.
    /// </summary>
    private const int PageSize = 10;

    public BalancesViewModel(ILeaveService leaveService, ICsvExportService csvExport,
        INotificationService notifications, IEmployeeService employeeService)
    {
        _leaveService = leaveService;
        _csvExport = csvExport;
        _notifications = notifications;
        _employeeService = employeeService;

        _balancesSearch = "";
        DepartmentOptions = new ObservableCollection<DepartmentSelectDto>();
        DisplayedBalances = new ObservableCollection<LeaveBalanceRecord>();
        BalancesPageItems = new ObservableCollection<PageItem>();
        _balancesCurrentPage = 1;
    }

    /// <summary>
    /// Returns the key itself when there is no running application or when the resource is missing
    /// or is not a string.
    /// </summary>
    private static string Res(string key) =>
        WpfApplication.Current?.Resources[key] as string ?? key;

    // ===== Departments filter =====
    public ObservableCollection<DepartmentSelectDto> DepartmentOptions { get; }

    private async Task EnsureDepartmentsLoadedAsync()
    {
        // The flag is set before the first await, so a second LoadAsync that overlaps this one
        // cannot add the options twice; if the fetch fails, it is not tried again.
        if (_departmentsLoaded) return;
        _departmentsLoaded = true;

        DepartmentOptions.Clear();

        // "All Depts" entry — Id = Guid.Empty acts as the sentinel the page uses
        var all = new DepartmentSelectDto(Guid.Empty, Res("Leave_AllDepts"), "", "");
        DepartmentOptions.Add(all);

        try
        {
            var depts = await _employeeService.GetDepartmentsForSelectAsync();
            // A null result is treated as an empty list, which leaves only the All Depts entry.
            foreach (var d in depts ?? new List<DepartmentSelectDto>())
                DepartmentOptions.Add(d);
        }
        catch
        {
            // keep just the All Depts entry on error
        }

        // Default selection to All Depts without triggering a reload
        _suppressDepartmentReload = true;
        // The ??= keeps an existing selection. The suppress flag stops OnSelectedDepartmentChanged
        // from starting a second, nested load while LoadAsync is still running.
        try { SelectedDepartment ??= all; }
        finally { _suppressDepartmentReload = false; }
    }

    // ===== Balances table =====
    public ObservableCollection<LeaveBalanceRecord> DisplayedBalances { get; }
    public ObservableCollection<PageItem> BalancesPageItems { get; }
    public int FilteredTotal { get; private set; }

    /// <summary>
    /// FilteredTotal 23 gives Ceiling(2.3) = 3; a total of 0 gives 0 pages, so Next stays disabled.
    /// </summary>
    public int BalancesTotalPages => (int)Math.Ceiling(FilteredTotal / (double)PageSize);
    public bool CanGoNextBalancesPage => BalancesCurrentPage < BalancesTotalPages;
    public bool CanGoPrevBalancesPage => BalancesCurrentPage > 1;
    public string BalancesPaginationInfo =>
        PaginationFormatter.FormatResultRange(BalancesCurrentPage, PageSize, FilteredTotal);

    [RelayCommand(CanExecute = nameof(CanGoNextBalancesPage))]
    private void NextBalancesPage() { if (BalancesCurrentPage < BalancesTotalPages) BalancesCurrentPage++; }

    [RelayCommand(CanExecute = nameof(CanGoPrevBalancesPage))]
    private void PrevBalancesPage() { if (BalancesCurrentPage > 1) BalancesCurrentPage--; }

    [RelayCommand]
    private void GoToBalancesPage(int? n)
    {
        // Null, out-of-range and current-page values are ignored, so no redundant load starts.
        if (n is { } p && p >= 1 && p <= BalancesTotalPages && p != BalancesCurrentPage)
            BalancesCurrentPage = p;
    }

    [RelayCommand]
    private async Task ExportBalancesReportAsync()
    {
        try
        {
            // The Guid.Empty All Depts sentinel is sent as null, meaning no department filter.
            var deptId = SelectedDepartment?.Id is { } g && g != Guid.Empty ? (Guid?)g : null;
            var filter = new LeaveBalanceFilterDto(
                SearchTerm: string.IsNullOrWhiteSpace(BalancesSearch) ? null : BalancesSearch.Trim(),
                DepartmentId: deptId,
                Page: 1,
                PageSize: 10000);
            var all = await _leaveService.GetBalancesAsync(filter);
            // A null result or an empty Items list shows a warning, and no file dialog is opened.
            if (all?.Items is not { Count: > 0 })
            {
                _notifications.ShowWarning("Export", "No leave balances to export.");
                return;
            }
            _csvExport.TrySaveCsv(
                $"Export Leave Balances",
                "leave-balances.csv",
                ["Employee", "Job Title", "Entitled", "Used", "Remaining", "Carried Over", "Unapproved"],
                all.Items.Select(b => new[]
                {
                    b.Name, b.JobTitle,
                    b.TotalEntitled.ToString(), b.Used.ToString(), b.Remaining.ToString(),
                    b.CarriedOver.ToString(), b.Unapproved.ToString()
                }));
        }
        catch (Exception ex) { _notifications.ShowError("Export", ex.Message); }
    }

    private void ResetBalancesToFirstPage()
    {
        // Assigning 1 when the page is already 1 would not raise the change hook, so the load is
        // started explicitly, fire-and-forget.
        if (BalancesCurrentPage == 1) _ = LoadAsync();
        else BalancesCurrentPage = 1;
    }

    public async Task LoadAsync(CancellationToken cancellationToken = default)
    {
        // Each call takes a new version number. An earlier call whose response arrives later sees
        // a mismatch and returns without touching the table. The finally block clears IsLoading
        // only for the latest call, so an older call cannot hide the indicator while a newer one
        // runs.
        var version = ++_loadVersion;
        IsLoading = true;
        try
        {
            await EnsureDepartmentsLoadedAsync();

            var deptId = SelectedDepartment?.Id is { } g && g != Guid.Empty ? (Guid?)g : null;
            var filter = new LeaveBalanceFilterDto(
                SearchTerm: string.IsNullOrWhiteSpace(BalancesSearch) ? null : BalancesSearch.Trim(),
                DepartmentId: deptId,
                Page: BalancesCurrentPage,
                PageSize: PageSize);
            var result = await _leaveService.GetBalancesAsync(filter);
            // A null result leaves the previous rows and totals in place.
            if (result is null || version != _loadVersion) return;

            FilteredTotal = result.TotalCount;
            DisplayedBalances.Clear();
            foreach (var row in result.Items)
            {
                DisplayedBalances.Add(new LeaveBalanceRecord(
                    row.Name, row.JobTitle, row.PhotoPath, row.Initials, row.HasPhoto,
                    row.TotalEntitled, row.Used, row.Remaining,
                    row.CarriedOver, row.Unapproved));
            }

            // FilteredTotal raises no notification of its own, so these computed properties and
            // the command states are refreshed by hand after the total changes.
            OnPropertyChanged(nameof(BalancesTotalPages));
            OnPropertyChanged(nameof(BalancesPaginationInfo));
            OnPropertyChanged(nameof(CanGoNextBalancesPage));
            OnPropertyChanged(nameof(CanGoPrevBalancesPage));
            NextBalancesPageCommand.NotifyCanExecuteChanged();
            PrevBalancesPageCommand.NotifyCanExecuteChanged();

            PaginationPageItemsBuilder.Rebuild(BalancesPageItems, BalancesCurrentPage, BalancesTotalPages);
        }
        finally { if (version == _loadVersion) IsLoading = false; }
    }

    // ===== Filters =====
    [ObservableProperty] private string _balancesSearch;
    [ObservableProperty] private bool _isLoading;

    [ObservableProperty] private DepartmentSelectDto? _selectedDepartment;
    private bool _suppressDepartmentReload;
    private bool _departmentsLoaded;
    private int _loadVersion;

    /// <summary>
    /// A page change alone updates the range text and the navigation flags through these
    /// attributes; the page count depends on FilteredTotal and is raised inside LoadAsync.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(BalancesPaginationInfo))]
    [NotifyPropertyChangedFor(nameof(CanGoNextBalancesPage))]
    [NotifyPropertyChangedFor(nameof(CanGoPrevBalancesPage))]
    private int _balancesCurrentPage;

    partial void OnBalancesSearchChanged(string value) => ResetBalancesToFirstPage();
    partial void OnSelectedDepartmentChanged(DepartmentSelectDto? value) { if (!_suppressDepartmentReload) ResetBalancesToFirstPage(); }
    /// <summary>
    /// Every page change reloads, including the reset to page 1 done by ResetBalancesToFirstPage.
    /// </summary>
    partial void OnBalancesCurrentPageChanged(int value) => _ = LoadAsync();
}
