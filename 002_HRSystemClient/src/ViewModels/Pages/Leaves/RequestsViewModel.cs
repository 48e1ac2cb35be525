/*
 * Runs the leave requests page: localized filter options, a paged list of request rows with
 * multi-selection, and a details screen for one request. A change to the search text or a filter
 * resets to page 1, and every page change starts LoadAsync, which builds a filter DTO, fetches one
 * page from the leave service and replaces the rows. Each row's PropertyChanged is wired to keep
 * the selection flags in step. Approve and reject actions call the service and then ask the
 * refresh coordinator to reload. A version counter drops results that a newer load has overtaken.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Application.DTOs.Leaves;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Navigation;
using HRSystem.Client.ViewModels.Pages.Attendance;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages.Leaves;

public partial class RequestsViewModel : ObservableObject
{
    /// <summary>
    /// Looks up a string in the application resources and falls back to the key itself when the
    /// entry is missing or is not a string.
    /// </summary>
    private static string Res(string key) =>
        System.Windows.Application.Current.Resources[key] as string ?? key;

    /// <summary>
    /// Rows per page, sent to the service and used for the total page count and the result-range
    /// text.
    /// </summary>
    private const int PageSize = 10;

    private readonly ILeaveService _leaveService;
    private readonly ILeavesRefreshCoordinator _coordinator;
    private readonly LeavesDialogsViewModel _dialogs;
    private readonly INotificationService _notifications;
    /// <summary>
    /// Set only by BindDashboard; while it is null, LoadAsync skips the dashboard notification.
    /// </summary>
    private LeavesDashboardViewModel? _dashboard;
    /// <summary>
    /// True while RefreshLocalized reselects filters, so the three filter change handlers do not
    /// reset the page and reload.
    /// </summary>
    private bool _refreshingLocalized;
    /// <summary>
    /// Raised by each LoadAsync call; a load applies its page only if no later call has raised it
    /// again.
    /// </summary>
    private int _loadVersion;
    // ── Filters
    public ObservableCollection<FilterOption<LeaveCategory?>> LeaveTypeFilterOptions { get; } = new();
    public ObservableCollection<FilterOption<LeavePeriodFilterKind>> PeriodFilterOptions { get; } = new();
    public ObservableCollection<FilterOption<LeaveRequestStatus?>> StatusFilterOptions { get; } = new();

    [ObservablePropertyAttribute] private FilterOption<LeaveCategory?>? _selectedLeaveTypeFilter;
    [ObservablePropertyAttribute] private FilterOption<LeavePeriodFilterKind>? _selectedPeriodFilter;
    [ObservablePropertyAttribute] private FilterOption<LeaveRequestStatus?>? _selectedStatusFilter;

    // ── Requests tab
    [ObservablePropertyAttribute] private string _requestsSearch = "";
    public ObservableCollection<LeaveRequestWrapper> DisplayedRequests { get; } = new();

    public ObservableCollection<PageItem> RequestsPageItems { get; } = new();
    /// <summary>
    /// Every new page number also triggers OnRequestsCurrentPageChanged, which starts a load.
    /// </summary>
    [ObservablePropertyAttribute, NotifyPropertyChangedFor(nameof(RequestsPaginationInfo)),
     NotifyPropertyChangedFor(nameof(CanGoNextRequestsPage)), NotifyPropertyChangedFor(nameof(CanGoPrevRequestsPage))]
    private int _requestsCurrentPage = 1;

    public int FilteredTotal { get; private set; }
    /// <summary>
    /// Rounds up, e.g. 23 results give 3 pages; 0 results give 0 pages, so CanGoNextRequestsPage is
    /// false.
    /// </summary>
    public int RequestsTotalPages => (int)Math.Ceiling((double)FilteredTotal / PageSize);
    public bool CanGoNextRequestsPage => RequestsCurrentPage < RequestsTotalPages;
    public bool CanGoPrevRequestsPage => RequestsCurrentPage > 1;
    public string RequestsPaginationInfo =>
        PaginationFormatter.FormatResultRange(RequestsCurrentPage, PageSize, FilteredTotal, Res("Leave_PagRequests"));

    [ObservablePropertyAttribute] private bool _isAllSelected;
    /// <summary>
    /// Drives whether ApproveSelectedCommand can run.
    /// </summary>
    [ObservablePropertyAttribute, NotifyCanExecuteChangedFor(nameof(ApproveSelectedCommand))] private bool _isAnySelected;

    [ObservablePropertyAttribute, NotifyPropertyChangedFor(nameof(IsListMode))] private bool _isRequestDetailsOpen;
    [ObservablePropertyAttribute] private LeaveRequestWrapper? _detailRequest;
    public ObservableCollection<ApprovalStep> DetailTimeline { get; } = new();
    public ObservableCollection<AttachmentItem> DetailAttachments { get; } = new();
    [ObservablePropertyAttribute] private string _detailReason = "";
    [ObservablePropertyAttribute] private int _detailBalanceUsed;

    [ObservablePropertyAttribute] private int _detailBalanceTotal;

    public RequestsViewModel(ILeaveService leaveService, ILeavesRefreshCoordinator coordinator,
        LeavesDialogsViewModel dialogs, INotificationService notifications)
    {
        _leaveService = leaveService;
        _coordinator = coordinator;
        _dialogs = dialogs;
        _notifications = notifications;
        BuildLeaveTypeOptions();
        BuildPeriodOptions();
        BuildStatusOptions();
        // Writing the backing fields skips the generated change handlers, so constructing the view
        // model does not start a load.
        _selectedLeaveTypeFilter = LeaveTypeFilterOptions[0];
        _selectedPeriodFilter = PeriodFilterOptions[0];
        _selectedStatusFilter = StatusFilterOptions[0];
    }

    /// <summary>Dashboard for refreshing KPIs when request list changes.</summary>
    public void BindDashboard(LeavesDashboardViewModel dashboard) => _dashboard = dashboard;

    /// <summary>Opens edit leave request dialog.</summary>
    public IAsyncRelayCommand<LeaveRequestWrapper> OpenEditLeaveRequestCommand => _dialogs.OpenEditLeaveRequestCommand;

    /// <summary>Opens add comment dialog.</summary>
    public IRelayCommand<LeaveRequestWrapper> OpenAddCommentCommand => _dialogs.OpenAddCommentCommand;

    /// <summary>
    /// Attached to each displayed row by LoadAsync; only IsSelected changes matter. Writing
    /// _isAllSelected directly and raising the notification by hand skips OnIsAllSelectedChanged,
    /// so clearing the header flag does not loop over the rows again.
    /// </summary>
    private void OnWrapperPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(LeaveRequestWrapper.IsSelected)) return;

        IsAnySelected = DisplayedRequests.Any(r => r.IsSelected);
        if (!IsAnySelected)
        {
            _isAllSelected = false;
            OnPropertyChanged(nameof(IsAllSelected));
        }
    }

    [RelayCommandAttribute(CanExecute = nameof(IsAnySelected))]
    private async Task ApproveSelectedAsync()
    {
        // Only rows that are both selected and still pending are sent; selected rows in other
        // states are left out silently.
        var ids = DisplayedRequests
            .Where(r => r.IsSelected && r.WorkflowStatus == LeaveRequestStatus.Pending)
            .Select(r => r.Id)
            .ToList();

        // Nothing is sent when no selected row is pending.
        if (ids.Count == 0) return;
        await _leaveService.ApproveBulkAsync(ids);
        // Cleared through the field so the rows are not iterated; the coordinator refresh reloads
        // the list afterwards.
        _isAllSelected = false;
        OnPropertyChanged(nameof(IsAllSelected));
        await _coordinator.RefreshAfterLeaveMutationAsync();
    }

    /// <summary>Changing filters resets to page 1.</summary>
    partial void OnRequestsSearchChanged(string value) => ResetRequestsToFirstPage();
    partial void OnSelectedLeaveTypeFilterChanged(FilterOption<LeaveCategory?>? value)
    {
        // During RefreshLocalized the same filter value is only being reselected, so no reload
        // happens.
        if (!_refreshingLocalized) ResetRequestsToFirstPage();
    }

    partial void OnSelectedPeriodFilterChanged(FilterOption<LeavePeriodFilterKind>? value)
    {
        if (!_refreshingLocalized) ResetRequestsToFirstPage();
    }

    partial void OnSelectedStatusFilterChanged(FilterOption<LeaveRequestStatus?>? value)
    {
        if (!_refreshingLocalized) ResetRequestsToFirstPage();
    }

    /// <summary>
    /// Pushes the header checkbox state to every displayed row; each row change also reaches
    /// OnWrapperPropertyChanged. IsAnySelected stays false when the list is empty.
    /// </summary>
    partial void OnIsAllSelectedChanged(bool value)
    {
        foreach (var req in DisplayedRequests)
            req.IsSelected = value;
        IsAnySelected = value && DisplayedRequests.Count > 0;
    }

    /// <summary>
    /// The load is started without being awaited.
    /// </summary>
    partial void OnRequestsCurrentPageChanged(int value) => _ = LoadAsync();

    /// <summary>Advances requests list one page.</summary>
    [RelayCommand(CanExecute = nameof(CanGoNextRequestsPage))]
    private void NextRequestsPage()
    {
        // Repeats the CanExecute check in case the method runs while that state is stale.
        if (RequestsCurrentPage < RequestsTotalPages) RequestsCurrentPage++;
    }

    /// <summary>Moves requests list back one page.</summary>
    [RelayCommand(CanExecute = nameof(CanGoPrevRequestsPage))]
    private void PrevRequestsPage()
    {
        if (RequestsCurrentPage > 1) RequestsCurrentPage--;
    }

    /// <summary>Jumps to a specific page when valid and different.</summary>
    [RelayCommand]
    private void GoToRequestsPage(int? n)
    {
        // A null page becomes 0 and fails the range check; e.g. with 3 pages, 4 or the current
        // page is ignored.
        var p = n ?? 0;
        if (p >= 1 && p <= RequestsTotalPages && p != RequestsCurrentPage)
            RequestsCurrentPage = p;
    }

    /// <summary>Approves an individual request row.</summary>
    [RelayCommand]
    private async Task ApproveRequestAsync(LeaveRequestWrapper r)
    {
        // Non-pending rows are ignored with no message.
        if (r.WorkflowStatus != LeaveRequestStatus.Pending) return;
        await _leaveService.ApproveRequestAsync(r.Id);
        _notifications.ShowSuccess("Leave Requests", "Request approved successfully.");
        await _coordinator.RefreshAfterLeaveMutationAsync();
    }

    /// <summary>Rejects an individual request row.</summary>
    [RelayCommand]
    private async Task RejectRequestAsync(LeaveRequestWrapper r)
    {
        if (r.WorkflowStatus != LeaveRequestStatus.Pending) return;
        await _leaveService.RejectRequestAsync(r.Id);
        _notifications.ShowSuccess("Leave Requests", "Request rejected successfully.");
        await _coordinator.RefreshAfterLeaveMutationAsync();
    }

    /// <summary>
    /// A blank search is sent as null and any other search trimmed; a missing period selection is
    /// treated as All before mapping to the API filter.
    /// </summary>
    public async Task LoadAsync(CancellationToken cancellationToken = default)
    {
        // Captured before the await so the check below can tell whether another load started
        // meanwhile.
        var version = ++_loadVersion;
        var filter = new LeaveRequestFilterDto(
            string.IsNullOrWhiteSpace(RequestsSearch) ? null : RequestsSearch.Trim(),
            SelectedLeaveTypeFilter?.Value,
            SelectedStatusFilter?.Value,
            LeaveFilterMapping.ToApiPeriodFilter(SelectedPeriodFilter?.Value ?? LeavePeriodFilterKind.All),
            RequestsCurrentPage, PageSize);

        var page = await _leaveService.GetRequestsAsync(filter);
        // A null result, or one overtaken by a newer load, leaves the current rows, total and
        // selection unchanged.
        if (page is null || version != _loadVersion) return;

        // FilteredTotal has no change notification of its own; the dependent properties are raised
        // further down.
        FilteredTotal = page.TotalCount;

        // Handlers are detached before clearing so discarded rows no longer update the selection
        // flags.
        foreach (var old in DisplayedRequests)
            old.PropertyChanged -= OnWrapperPropertyChanged;

        DisplayedRequests.Clear();
        foreach (var dto in page.Items)
        {
            var w = LeaveRequestWrapper.FromListDto(dto);
            w.PropertyChanged += OnWrapperPropertyChanged;
            DisplayedRequests.Add(w);
        }

        // Selection resets for the new rows; the field write keeps OnIsAllSelectedChanged from
        // touching their IsSelected.
        _isAllSelected = false;
        IsAnySelected = false;
        OnPropertyChanged(nameof(IsAllSelected));

        // These computed values depend on FilteredTotal, so they and the paging commands'
        // CanExecute are refreshed by hand.
        OnPropertyChanged(nameof(RequestsTotalPages));
        OnPropertyChanged(nameof(RequestsPaginationInfo));
        OnPropertyChanged(nameof(CanGoNextRequestsPage));
        OnPropertyChanged(nameof(CanGoPrevRequestsPage));
        NextRequestsPageCommand.NotifyCanExecuteChanged();
        PrevRequestsPageCommand.NotifyCanExecuteChanged();

        // Recreates the page-number items from the current page and the new page count.
        PaginationPageItemsBuilder.Rebuild(RequestsPageItems, RequestsCurrentPage, RequestsTotalPages);

        _dashboard?.NotifyAvgLabelChanged();
    }

    private void ResetRequestsToFirstPage()
    {
        // When already on page 1, assigning 1 would not change the value and no handler would
        // fire, so the load is started directly.
        if (RequestsCurrentPage == 1)
            _ = LoadAsync();
        else
            RequestsCurrentPage = 1;
    }


    /// <summary>
    /// Replaces every option with a new object holding current resource text; the old selected
    /// object is no longer in the list, which is why RefreshLocalized reselects by value.
    /// </summary>
    private void BuildLeaveTypeOptions()
    {
        LeaveTypeFilterOptions.Clear();
        LeaveTypeFilterOptions.Add(new(Res("Leave_FilterLeaveType"), null));
        LeaveTypeFilterOptions.Add(new(Res("Leave_AnnualLeave"), LeaveCategory.Annual));
        LeaveTypeFilterOptions.Add(new(Res("Leave_SickLeave"), LeaveCategory.Sick));
        LeaveTypeFilterOptions.Add(new(Res("Leave_MaternityLeave"), LeaveCategory.Maternity));
        LeaveTypeFilterOptions.Add(new(Res("Leave_PersonalLeave"), LeaveCategory.Personal));
    }

    private void BuildPeriodOptions()
    {
        PeriodFilterOptions.Clear();
        PeriodFilterOptions.Add(new(Res("Leave_FilterPeriod"), LeavePeriodFilterKind.All));
        PeriodFilterOptions.Add(new(Res("Leave_FilterThisMonth"), LeavePeriodFilterKind.ThisMonth));
        PeriodFilterOptions.Add(new(Res("Leave_FilterLastMonth"), LeavePeriodFilterKind.LastMonth));
        PeriodFilterOptions.Add(new(Res("Leave_FilterThisQuarter"), LeavePeriodFilterKind.ThisQuarter));
    }

    private void BuildStatusOptions()
    {
        StatusFilterOptions.Clear();
        StatusFilterOptions.Add(new(Res("Leave_FilterStatus"), null));
        StatusFilterOptions.Add(new(Res("Leave_StatusPending"), LeaveRequestStatus.Pending));
        StatusFilterOptions.Add(new(Res("Leave_StatusApproved"), LeaveRequestStatus.Approved));
        StatusFilterOptions.Add(new(Res("Leave_StatusRejected"), LeaveRequestStatus.Rejected));
    }

    /// <summary>
    /// Remembers the selected values, rebuilds the option lists in the current language and
    /// reselects the matching new options, then refreshes each row's text.
    /// </summary>
    public void RefreshLocalized()
    {
        var selLeaveType = SelectedLeaveTypeFilter?.Value;
        var selPeriod = SelectedPeriodFilter?.Value ?? LeavePeriodFilterKind.All;
        var selStatus = SelectedStatusFilter?.Value;
        _refreshingLocalized = true;
        try
        {
            BuildLeaveTypeOptions();
            BuildPeriodOptions();
            BuildStatusOptions();
            SelectedLeaveTypeFilter = FindOption(LeaveTypeFilterOptions, selLeaveType);
            SelectedPeriodFilter = FindOption(PeriodFilterOptions, selPeriod);
            SelectedStatusFilter = FindOption(StatusFilterOptions, selStatus);
            foreach (var r in DisplayedRequests) r.RefreshLocalized();
        }
        finally
        {
            // Reset in finally so a failure during the rebuild still leaves later filter changes
            // able to reload.
            _refreshingLocalized = false;
        }
    }

    /// <summary>
    /// Returns the option whose value matches, else the first entry, or null for an empty list;
    /// Nullable.Equals treats two nulls as equal, so the "no filter" entry is found.
    /// </summary>
    private static FilterOption<LeaveCategory?> FindOption(
        ObservableCollection<FilterOption<LeaveCategory?>> col, LeaveCategory? value)
    {
        foreach (var o in col)
            if (Nullable.Equals(o.Value, value)) return o;
        return col.Count > 0 ? col[0] : null!;
    }

    /// <summary>
    /// Same lookup for the non-nullable period kind, compared with ==.
    /// </summary>
    private static FilterOption<LeavePeriodFilterKind> FindOption(
        ObservableCollection<FilterOption<LeavePeriodFilterKind>> col, LeavePeriodFilterKind value)
    {
        foreach (var o in col)
            if (o.Value == value) return o;
        return col.Count > 0 ? col[0] : null!;
    }

    private static FilterOption<LeaveRequestStatus?> FindOption(
        ObservableCollection<FilterOption<LeaveRequestStatus?>> col, LeaveRequestStatus? value)
    {
        foreach (var o in col)
            if (Nullable.Equals(o.Value, value)) return o;
        return col.Count > 0 ? col[0] : null!;
    }


    public bool IsListMode => !IsRequestDetailsOpen;
    /// <summary>
    /// E.g. 5 used of 20 leaves 15.
    /// </summary>
    public int DetailBalanceRemaining => DetailBalanceTotal - DetailBalanceUsed;
    /// <summary>
    /// Returns 0 when the total is 0 rather than dividing by zero; 5 of 20 gives 0.25.
    /// </summary>
    public double DetailBalanceRatio => DetailBalanceTotal == 0 ? 0 : (double)DetailBalanceUsed / DetailBalanceTotal;

    /// <summary>Opens the leave request details screen from the list.</summary>
    [RelayCommand]
    private async Task ViewRequestDetailsAsync(LeaveRequestWrapper r)
    {
        // The row is kept so the detail approve and reject commands act on it.
        DetailRequest = r;
        LeaveRequestDetailDto? detail = await _leaveService.GetRequestByIdAsync(r.Id);
        if (detail is not null)
        {
            DetailReason = detail.Reason ?? string.Empty;
            DetailBalanceUsed = detail.BalanceUsed;
            DetailBalanceTotal = detail.BalanceTotal;
        }
        else
        {
            // When the service returns no detail, reason and balances are cleared instead of
            // keeping the previous request's values.
            DetailReason = string.Empty;
            DetailBalanceUsed = 0;
            DetailBalanceTotal = 0;
        }
        // These computed properties have no generated notification, so they are raised after both
        // balance fields are set.
        OnPropertyChanged(nameof(DetailBalanceRemaining));
        OnPropertyChanged(nameof(DetailBalanceRatio));


        // The timeline comes from the row's status, not the fetched detail: pending adds an active
        // approval step, any other status a finished decision step with the row's status text.
        DetailTimeline.Clear();
        DetailTimeline.Add(new("Request Submitted", "Submitted", "done"));
        if (r.WorkflowStatus == LeaveRequestStatus.Pending)
            DetailTimeline.Add(new("Approval", "Pending review", "active"));
        else
            DetailTimeline.Add(new("Decision", r.Status, "done"));

        // Attachments are emptied and not filled here.
        DetailAttachments.Clear();
        // The details screen opens only after its data has been set.
        IsRequestDetailsOpen = true;
    }

    /// <summary>Closes request details and returns to the list.</summary>
    [RelayCommand]
    private void BackToRequests() => IsRequestDetailsOpen = false;

    /// <summary>Approves the pending request shown in details.</summary>
    [RelayCommand]
    private async Task ApproveDetailRequestAsync()
    {
        // For a non-pending request no service call is made, but the screen still closes and the
        // list still refreshes.
        if (DetailRequest is null) return;
        if (DetailRequest.WorkflowStatus == LeaveRequestStatus.Pending)
        {
            await _leaveService.ApproveRequestAsync(DetailRequest.Id);
            _notifications.ShowSuccess("Leave Requests", "Request approved successfully.");
        }
        IsRequestDetailsOpen = false;
        await _coordinator.RefreshAfterLeaveMutationAsync();
    }

    /// <summary>Rejects the pending request shown in details.</summary>
    [RelayCommand]
    private async Task RejectDetailRequestAsync()
    {
        // Mirrors the approve path: only a pending request is rejected, and the screen closes and
        // refreshes either way.
        if (DetailRequest is null) return;
        if (DetailRequest.WorkflowStatus == LeaveRequestStatus.Pending)
        {
            await _leaveService.RejectRequestAsync(DetailRequest.Id);
            _notifications.ShowSuccess("Leave Requests", "Request rejected successfully.");
        }
        IsRequestDetailsOpen = false;
        await _coordinator.RefreshAfterLeaveMutationAsync();
    }
}
