/*
 * Backs a leave dashboard. LoadAsync fetches one dashboard summary from the leave service, copies
 * its counts into bindable properties and rebuilds LiveActivity. The average-days label is
 * computed from MonthlyTotalDays and the requests view model's FilteredTotal; this class does not
 * watch FilteredTotal, so NotifyAvgLabelChanged must be called when it changes. Approve and reject
 * commands act only on pending items, show a success message, then hand the refresh to the
 * coordinator.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Client.Services;
using HRSystem.Domain.Enums;

namespace HRSystem.Client.ViewModels.Pages.Leaves;

public partial class LeavesDashboardViewModel : ObservableObject
{
    private readonly ILeaveService _leaveService;
    private readonly RequestsViewModel _requests;
    private readonly ILeavesRefreshCoordinator _leavesCoordinator;
    private readonly INotificationService _notifications;

    // ── Summary cards ─────────────────────────────────────────────────────────

    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private int  _pendingCount;
    [ObservableProperty] private int  _approvedCount;
    [ObservableProperty] private int  _rejectedCount;
    [ObservableProperty] private int  _monthlyTotalDays;

    // ── Avg days (depends on _requests.FilteredTotal) ─────────────────────────

    private static string Res(string key) =>
        System.Windows.Application.Current.Resources[key] as string ?? key;

    /// <summary>
    /// Res falls back to the key itself when the resource is missing or not a string.
    /// </summary>
    public string AvgDaysPerEmpLabel
    {
        get
        {
            // Clamping to at least 1 avoids dividing by zero; with 25 monthly days and 10 filtered
            // requests the label ends in "2.5", and with 0 filtered requests it ends in " 0".
            var denom = Math.Max(1, _requests.FilteredTotal);
            return _requests.FilteredTotal == 0
                ? Res("Leave_AvgDaysPerEmp") + " 0"
                : $"{Res("Leave_AvgDaysPerEmp")} {MonthlyTotalDays / (double)denom:F1}";
        }
    }

    public ObservableCollection<LeaveRequestWrapper> LiveActivity { get; }

    // ── Constructor ───────────────────────────────────────────────────────────

    public LeavesDashboardViewModel(
        ILeaveService leaveService,
        RequestsViewModel requests,
        ILeavesRefreshCoordinator coordinator,
        INotificationService notifications)
    {
        _leaveService = leaveService;
        _requests = requests;
        _leavesCoordinator = coordinator;
        _notifications = notifications;
        LiveActivity = [];
    }

    // ── Public API ────────────────────────────────────────────────────────────

    public async Task LoadAsync(CancellationToken cancellationToken = default)
    {
        IsLoading = true;
        try
        {
            var dto = await _leaveService.GetDashboardAsync();
            // A null result keeps the previous figures and list, and the finally block still
            // clears IsLoading.
            if (dto is null) return;

            PendingCount  = dto.PendingCount;
            ApprovedCount = dto.ApprovedCount;
            RejectedCount = dto.RejectedCount;
            MonthlyTotalDays = dto.MonthlyTotalDays;

            // The list is cleared and refilled in place so bindings keep the same collection
            // instance.
            LiveActivity.Clear();
            foreach (var item in dto.LiveActivity)
                LiveActivity.Add(LeaveRequestWrapper.FromListDto(item));

            // AvgDaysPerEmpLabel has no backing field, so it must be raised by hand after
            // MonthlyTotalDays changes.
            OnPropertyChanged(nameof(AvgDaysPerEmpLabel));
        }
        finally
        {
            IsLoading = false;
        }
    }

    // ── Live activity actions ─────────────────────────────────────────────────

    [RelayCommand]
    private async Task ApproveLiveItemAsync(LeaveRequestWrapper r)
    {
        // Non-pending items are ignored without any message.
        if (r.WorkflowStatus != LeaveRequestStatus.Pending) return;
        // If this call throws, no success message is shown and no refresh happens.
        await _leaveService.ApproveRequestAsync(r.Id);
        _notifications.ShowSuccess("Leave Requests", "Request approved successfully.");
        await _leavesCoordinator.RefreshAfterLeaveMutationAsync();
    }

    [RelayCommand]
    private async Task RejectLiveItemAsync(LeaveRequestWrapper r)
    {
        if (r.WorkflowStatus != LeaveRequestStatus.Pending) return;
        await _leaveService.RejectRequestAsync(r.Id);
        _notifications.ShowSuccess("Leave Requests", "Request rejected successfully.");
        await _leavesCoordinator.RefreshAfterLeaveMutationAsync();
    }

    [RelayCommand]
    private void NavigateToRequests()
    {
        _leavesCoordinator.NavigateToRequestsTab();
    }

    public void NotifyAvgLabelChanged() => OnPropertyChanged(nameof(AvgDaysPerEmpLabel));
}
