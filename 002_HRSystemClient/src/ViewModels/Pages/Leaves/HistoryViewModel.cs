/*
 * Backs the leave history page: filter selections, a paged list of history rows fetched from
 * ILeaveService, a pager, and two popups (action details and add remark). Any change to the search
 * text, leave type, date or department sends the view back to page 1. Moving to a page, including
 * that reset, starts LoadAsync. LoadAsync builds the query from the search text, leave type, page
 * and page size, and replaces the rows only if no newer load started meanwhile. RefreshLocalized
 * rebuilds the option labels from application resources and keeps the chosen values without
 * starting a reload.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs.Leaves;
using HRSystem.Client.Models;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Pages.Attendance;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages.Leaves;

public partial class HistoryViewModel : ObservableObject
{
    private readonly ILeaveService _leaveService;

    /// <summary>
    /// Looks the key up in the application resources and falls back to the key itself when the
    /// entry is missing or is not a string.
    /// </summary>
    private static string Res(string key) => System.Windows.Application.Current.Resources[key] as string ?? key;

    [ObservableProperty]
    private string _historySearch = "";
    public ObservableCollection<FilterOption<LeaveCategory?>> HistoryLeaveTypeOptions { get; } = [];
    public ObservableCollection<FilterOption<LeaveHistoryDateFilterKind>> HistoryDateOptions { get; } = [];
    public ObservableCollection<FilterOption<string>> HistoryDeptOptions { get; } = [];

    [ObservableProperty]
    private FilterOption<LeaveCategory?>? _selectedHistoryLeaveType;

    [ObservableProperty]
    private FilterOption<LeaveHistoryDateFilterKind>? _selectedHistoryDate;

    [ObservableProperty]
    private FilterOption<string>? _selectedHistoryDept;

    public ObservableCollection<LeaveHistoryRecord> DisplayedHistory { get; } = [];

    public ObservableCollection<PageItem> HistoryPageItems { get; } = [];

    private const int PageSize = 10;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HistoryPaginationInfo), nameof(CanGoNextHistoryPage), nameof(CanGoPrevHistoryPage))]
    private int _historyCurrentPage = 1;

    /// <summary>
    /// The constructor assigns the backing fields rather than the properties, so the generated
    /// change handlers do not run and no load starts here. Rows first appear when LoadAsync is
    /// called or a filter or page changes.
    /// </summary>
    public HistoryViewModel(ILeaveService leaveService)
    {
        _leaveService = leaveService;
        BuildLeaveTypeOptions();
        BuildDateOptions();
        BuildDeptOptions();
        BuildRemarkStatusOptions();
        _selectedHistoryLeaveType = HistoryLeaveTypeOptions[0];
        _selectedHistoryDate = HistoryDateOptions[0];
        _selectedHistoryDept = HistoryDeptOptions[0];
        // The four remark options are built just above, so this always picks "Keep current
        // status".
        _selectedRemarkStatus = RemarkStatusOptions.Count > 0 ? RemarkStatusOptions[0] : null;
    }

    /// <summary>Total rows matching the current filter (query result count).</summary>
    public int FilteredTotal { get; private set; }

    /// <summary>
    /// Rounds up so a partial last page counts. For example, 23 rows give ceil(2.3) = 3 pages. With
    /// 0 rows there are 0 pages, so both paging commands stay disabled.
    /// </summary>
    public int HistoryTotalPages => (int)Math.Ceiling(FilteredTotal / (double)PageSize);
    public bool CanGoNextHistoryPage => HistoryCurrentPage < HistoryTotalPages;
    public bool CanGoPrevHistoryPage => HistoryCurrentPage > 1;

    public string HistoryPaginationInfo =>
        PaginationFormatter.FormatResultRange(HistoryCurrentPage, PageSize, FilteredTotal, Res("Leave_PagHistory"));

    [RelayCommand(CanExecute = nameof(CanGoNextHistoryPage))]
    private void NextHistoryPage() { if (HistoryCurrentPage < HistoryTotalPages) HistoryCurrentPage++; }

    [RelayCommand(CanExecute = nameof(CanGoPrevHistoryPage))]
    private void PrevHistoryPage() { if (HistoryCurrentPage > 1) HistoryCurrentPage--; }

    /// <summary>
    /// Ignores null, out-of-range and current-page numbers. When there are no pages, every number
    /// is rejected.
    /// </summary>
    [RelayCommand]
    private void GoToHistoryPage(int? n) { if (n.HasValue && n.Value >= 1 && n.Value <= HistoryTotalPages && n.Value != HistoryCurrentPage) HistoryCurrentPage = n.Value; }

    /// <summary>
    /// Every page change, from the commands or from ResetHistoryToFirstPage, reloads the current
    /// page.
    /// </summary>
    partial void OnHistoryCurrentPageChanged(int value)
    {
        LoadAsync();
    }

    // ── Action Details Popup ──────────────────────────────
    [ObservableProperty]
    private bool _isActionDetailsOpen;

    [ObservableProperty]
    private LeaveHistoryRecord? _selectedHistoryItem;

    [RelayCommand]
    private void ViewActionDetails(LeaveHistoryRecord record)
    {
        SelectedHistoryItem = record;
        // The record is set before the popup opens, so the popup binds to the new item. Closing
        // the popup does not clear it.
        IsActionDetailsOpen = true;
    }

    [RelayCommand]
    private void CloseActionDetails()
    {
        IsActionDetailsOpen = false;
    }

    // ── Add Remark Popup ──────────────────────────────────
    [ObservableProperty]
    private bool _isAddRemarkOpen;

    public ObservableCollection<FilterOption<LeaveRemarkStatusOption>> RemarkStatusOptions { get; } = [];

    [ObservableProperty]
    private FilterOption<LeaveRemarkStatusOption>? _selectedRemarkStatus;

    [ObservableProperty]
    private string _remarkText = "";

    [RelayCommand]
    private void OpenAddRemark()
    {
        IsAddRemarkOpen = true;
    }

    /// <summary>
    /// Closing also resets the form: the status goes back to the first option and the text to
    /// empty, so the next opening starts clean.
    /// </summary>
    [RelayCommand]
    private void CloseAddRemark()
    {
        IsAddRemarkOpen = false;
        SelectedRemarkStatus = RemarkStatusOptions.Count > 0 ? RemarkStatusOptions[0] : null;
        RemarkText = "";
    }

    [RelayCommand]
    private void SaveRemark()
    {
        CloseAddRemark();
    }

    private void BuildRemarkStatusOptions()
    {
        RemarkStatusOptions.Clear();
        // These labels are fixed English text and are not taken from resources, so
        // RefreshLocalized leaves them unchanged.
        RemarkStatusOptions.Add(new FilterOption<LeaveRemarkStatusOption>("Keep current status", LeaveRemarkStatusOption.KeepCurrent));
        RemarkStatusOptions.Add(new FilterOption<LeaveRemarkStatusOption>("Approved", LeaveRemarkStatusOption.Approved));
        RemarkStatusOptions.Add(new FilterOption<LeaveRemarkStatusOption>("Rejected", LeaveRemarkStatusOption.Rejected));
        RemarkStatusOptions.Add(new FilterOption<LeaveRemarkStatusOption>("Pending", LeaveRemarkStatusOption.Pending));
    }

    /// <summary>
    /// Set only while RefreshLocalized swaps the option lists, so that reselecting equivalent
    /// options does not reset the page and reload.
    /// </summary>
    private bool _refreshingLocalized;
    /// <summary>
    /// Incremented by each LoadAsync. Only the load whose number is still current may write its
    /// results.
    /// </summary>
    private int _loadVersion;

    partial void OnHistorySearchChanged(string value)
    {
        ResetHistoryToFirstPage();
    }

    partial void OnSelectedHistoryLeaveTypeChanged(FilterOption<LeaveCategory?>? value)
    {
        if (!_refreshingLocalized) ResetHistoryToFirstPage();
    }

    partial void OnSelectedHistoryDateChanged(FilterOption<LeaveHistoryDateFilterKind>? value)
    {
        if (!_refreshingLocalized) ResetHistoryToFirstPage();
    }

    partial void OnSelectedHistoryDeptChanged(FilterOption<string>? value)
    {
        if (!_refreshingLocalized) ResetHistoryToFirstPage();
    }

    /// <summary>
    /// Runs exactly one load per filter change. If the page is not 1, setting it to 1 loads through
    /// OnHistoryCurrentPageChanged. If it is already 1, no change event fires, so the load is
    /// started here.
    /// </summary>
    private void ResetHistoryToFirstPage()
    {
        if (HistoryCurrentPage != 1)
            HistoryCurrentPage = 1;
        else
        {
            LoadAsync();
        }
    }

    public async Task LoadAsync(CancellationToken cancellationToken = default)
    {
        var version = ++_loadVersion;
        // Whitespace-only search text becomes null. Other text is trimmed, so "  ann " is sent as
        // "ann". A null leave type means the "all types" option.
        var filter = new LeaveHistoryFilterDto(
            string.IsNullOrWhiteSpace(HistorySearch) ? null : HistorySearch.Trim(),
            SelectedHistoryLeaveType?.Value,
            HistoryCurrentPage,
            PageSize);

        var result = await _leaveService.GetHistoryAsync(filter);
        // On a null result, or once a newer load has started, the previous rows, total and pager
        // stay as they were.
        if (result is null || version != _loadVersion) return;

        FilteredTotal = result.TotalCount;
        DisplayedHistory.Clear();
        foreach (var row in result.Items)
            DisplayedHistory.Add(new LeaveHistoryRecord(row.Id, row.Name, row.EmployeeCode, row.PhotoPath, row.Initials, row.HasPhoto, row.LeaveType, row.Action, row.PerformedBy, row.DateTime));

        // FilteredTotal and the values derived from it do not raise change events themselves, so
        // they are announced here after the new total is set. The command states are refreshed
        // here too.
        OnPropertyChanged(nameof(HistoryTotalPages));
        OnPropertyChanged(nameof(HistoryPaginationInfo));
        OnPropertyChanged(nameof(CanGoNextHistoryPage));
        OnPropertyChanged(nameof(CanGoPrevHistoryPage));
        NextHistoryPageCommand.NotifyCanExecuteChanged();
        PrevHistoryPageCommand.NotifyCanExecuteChanged();
        // Rebuilds the page buttons from the current page and the new page count.
        PaginationPageItemsBuilder.Rebuild(HistoryPageItems, HistoryCurrentPage, HistoryTotalPages);
    }

    private void BuildLeaveTypeOptions()
    {
        HistoryLeaveTypeOptions.Clear();
        // The first option has a null value and acts as "no leave-type filter". FindOption relies
        // on it as the fallback.
        HistoryLeaveTypeOptions.Add(new(Res("Leave_FilterLeaveType"), null));
        HistoryLeaveTypeOptions.Add(new(Res("Leave_AnnualLeave"), LeaveCategory.Annual));
        HistoryLeaveTypeOptions.Add(new(Res("Leave_SickLeave"), LeaveCategory.Sick));
        HistoryLeaveTypeOptions.Add(new(Res("Leave_MaternityLeave"), LeaveCategory.Maternity));
        HistoryLeaveTypeOptions.Add(new(Res("Leave_PersonalLeave"), LeaveCategory.Personal));
    }

    private void BuildDateOptions()
    {
        HistoryDateOptions.Clear();
        HistoryDateOptions.Add(new(Res("Leave_FilterDate"), LeaveHistoryDateFilterKind.All));
        HistoryDateOptions.Add(new(Res("Leave_FilterThisWeek"), LeaveHistoryDateFilterKind.ThisWeek));
        HistoryDateOptions.Add(new(Res("Leave_FilterThisMonth"), LeaveHistoryDateFilterKind.ThisMonth));
        HistoryDateOptions.Add(new(Res("Leave_FilterLastMonth"), LeaveHistoryDateFilterKind.LastMonth));
    }

    private void BuildDeptOptions()
    {
        HistoryDeptOptions.Clear();
        // The empty-string value is the "all departments" choice. Only this label is localized;
        // the department names are fixed.
        HistoryDeptOptions.Add(new(Res("Leave_FilterDepartment"), ""));
        HistoryDeptOptions.Add(new("Engineering", "Engineering"));
        HistoryDeptOptions.Add(new("Marketing", "Marketing"));
        HistoryDeptOptions.Add(new("Sales", "Sales"));
        HistoryDeptOptions.Add(new("Operations", "Operations"));
        HistoryDeptOptions.Add(new("HR", "HR"));
        HistoryDeptOptions.Add(new("Finance", "Finance"));
        HistoryDeptOptions.Add(new("Design", "Design"));
    }

    public void RefreshLocalized()
    {
        var leaveVal = SelectedHistoryLeaveType?.Value;
        var dateVal = SelectedHistoryDate?.Value ?? LeaveHistoryDateFilterKind.All;
        var deptVal = SelectedHistoryDept?.Value ?? "";
        // Compared by reference against the list that is still in place, before it is rebuilt.
        var deptWasFirst = SelectedHistoryDept == HistoryDeptOptions[0];

        _refreshingLocalized = true;
        try
        {
            // Each Build method clears its list first, which can leave the bound selections stale.
            // The flag keeps the resulting selection changes from reloading.
            BuildLeaveTypeOptions();
            BuildDateOptions();
            var firstDept = HistoryDeptOptions.Count > 0 ? HistoryDeptOptions[0] : null;
            BuildDeptOptions();

            SelectedHistoryLeaveType = FindOption(HistoryLeaveTypeOptions, leaveVal);
            SelectedHistoryDate = FindOption(HistoryDateOptions, dateVal);
            // If the placeholder was selected, the new placeholder is selected. Otherwise the
            // department is matched again by its value.
            if (firstDept != null && deptWasFirst)
                SelectedHistoryDept = HistoryDeptOptions[0];
            else
                SelectedHistoryDept = FindDept(deptVal);
        }
        finally
        {
            _refreshingLocalized = false;
        }
    }

    /// <summary>
    /// Compares with Equals so a null value matches the null "all types" option. An unmatched value
    /// falls back to the first option, or null if the list is empty.
    /// </summary>
    private static FilterOption<LeaveCategory?>? FindOption(ObservableCollection<FilterOption<LeaveCategory?>> col, LeaveCategory? value)
    {
        foreach (var item in col)
            if (Equals(item.Value, value)) return item;
        return col.Count > 0 ? col[0] : null;
    }

    private static FilterOption<LeaveHistoryDateFilterKind>? FindOption(ObservableCollection<FilterOption<LeaveHistoryDateFilterKind>> col, LeaveHistoryDateFilterKind value)
    {
        foreach (var item in col)
            if (item.Value == value) return item;
        return col.Count > 0 ? col[0] : null;
    }

    /// <summary>
    /// Matches by department value and falls back to the first option ("all departments") when
    /// nothing matches.
    /// </summary>
    private FilterOption<string>? FindDept(string value)
    {
        foreach (var item in HistoryDeptOptions)
            if (item.Value == value) return item;
        return HistoryDeptOptions.Count > 0 ? HistoryDeptOptions[0] : null;
    }
}
