using HRSystem.Application.DTOs;
using HRSystem.Client.Services;

namespace HRSystem.Client.ViewModels.Pages.Leaves;

/// <summary>Coordinates refreshing the active Leaves hub tab after create / edit / cancel actions.</summary>
public interface ILeavesRefreshCoordinator
{
    /// <summary>
    /// Refreshes only the active tab. The method below covers dashboard, requests and calendar
    /// together.
    /// </summary>
    Task RefreshAfterLeaveMutationAsync(CancellationToken cancellationToken = default);

    /// <summary>Dashboard, Requests list, and Calendar month — after actions that move requests between tabs.</summary>
    Task RefreshDashboardRequestsAndCalendarAsync(CancellationToken cancellationToken = default);

    void NavigateToRequestsTab();
}

public enum LeaveRemarkStatusOption
{
    /// <summary>
    /// KeepCurrent is the zero value, so the default leaves the status unchanged.
    /// </summary>
    KeepCurrent,
    Approved,
    Rejected,
    Pending
}

public enum LeaveNewLeaveCategoryKey
{
    Annual,
    Sick,
    Personal
}

public enum LeavePeriodFilterKind
{
    /// <summary>
    /// All is the zero value here and in the history filter.
    /// </summary>
    All,
    ThisMonth,
    LastMonth,
    ThisQuarter
}

public enum LeaveHistoryDateFilterKind
{
    All,
    ThisWeek,
    ThisMonth,
    LastMonth
}

public enum LeaveReportPeriodFilter
{
    /// <summary>
    /// FullYear is the zero value, whereas the other leave period filters default to All.
    /// </summary>
    FullYear,
    ThisMonth,
    LastMonth,
    ThisQuarter
}
