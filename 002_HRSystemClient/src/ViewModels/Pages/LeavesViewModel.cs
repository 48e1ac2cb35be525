/*
 * Coordinates a six-tab leave page. The constructor builds one child view model per tab plus a
 * shared dialogs model, wires them to each other and to this coordinator, and starts loading every
 * tab at once. After that, switching tabs reloads only the selected tab, and callers can reload a
 * smaller set of tabs after a leave is changed. History and dialog state is re-exposed through
 * pass-through properties, and child PropertyChanged events are relayed so bindings on this object
 * stay current. Load failures are caught and written to Trace instead of being propagated.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HRSystem.Client.Models;
using HRSystem.Client.Services;
using HRSystem.Client.ViewModels.Pages.Leaves;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace HRSystem.Client.ViewModels.Pages;

public partial class LeavesViewModel : ObservableObject, ILeavesRefreshCoordinator, IRefreshable
{
    /// <summary>
    /// Makes the full load in InitializeAsync run only once; RefreshAsync clears it to force
    /// another full load.
    /// </summary>
    private bool _initialized;

    /// <summary>
    /// Index 0 to 5 maps to dashboard, requests, calendar, balances, reports and history; the
    /// attributes raise change notifications for each matching IsXTab flag.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDashboardTab))]
    [NotifyPropertyChangedFor(nameof(IsRequestsTab))]
    [NotifyPropertyChangedFor(nameof(IsCalendarTab))]
    [NotifyPropertyChangedFor(nameof(IsBalancesTab))]
    [NotifyPropertyChangedFor(nameof(IsReportsTab))]
    [NotifyPropertyChangedFor(nameof(IsHistoryTab))]
    private int _selectedTabIndex;

    public LeavesViewModel(
        IEmployeeService employeeService,
        ILeaveService leaveService,
        INotificationService notifications,
        ICsvExportService csvExport)
    {
        // Dialogs is created first because Requests and Calendar receive it, and Requests must
        // exist before Dashboard. BindDashboard then closes the two-way link between Requests and
        // Dashboard.
        Dialogs = new LeavesDialogsViewModel(employeeService, leaveService, this, notifications);
        Requests = new RequestsViewModel(leaveService, this, Dialogs, notifications);
        History = new HistoryViewModel(leaveService);
        Dashboard = new LeavesDashboardViewModel(leaveService, Requests, this, notifications);
        Requests.BindDashboard(Dashboard);
        Calendar = new LeavesCalendarViewModel(leaveService, employeeService, Dialogs);
        Balances = new BalancesViewModel(leaveService, csvExport, notifications, employeeService);
        Reports = new LeavesReportsViewModel(leaveService);

        // These relays keep the delegated properties below observable; without them, bindings to
        // LeavesActiveDialog or the history flags would not refresh.
        Dialogs.PropertyChanged += OnDialogsPropertyChanged;
        History.PropertyChanged += OnHistoryPropertyChanged;

        // Month options are prepared synchronously, before InitializeAsync starts
        // Calendar.LoadAsync.
        Calendar.InitCalendarMonthOptions();

        // Not awaited: the constructor returns as soon as the loads reach their first await.
        // Errors are caught and traced inside InitializeAsync.
        InitializeAsync();
    }

    public LeavesDashboardViewModel Dashboard { get; }

    public RequestsViewModel Requests { get; }

    public LeavesCalendarViewModel Calendar { get; }

    public BalancesViewModel Balances { get; }

    public LeavesReportsViewModel Reports { get; }

    public HistoryViewModel History { get; }

    public LeavesDialogsViewModel Dialogs { get; }

    // ── History detail panel (delegated to HistoryViewModel) ─────────────────

    public IRelayCommand OpenAddRemarkCommand => History.OpenAddRemarkCommand;

    public IRelayCommand CloseActionDetailsCommand => History.CloseActionDetailsCommand;

    public LeaveHistoryRecord? SelectedHistoryItem => History.SelectedHistoryItem;

    /// <summary>
    /// The change notification for this property comes from OnDialogsPropertyChanged, not from
    /// Dialogs directly.
    /// </summary>
    public object? LeavesActiveDialog => Dialogs.LeavesActiveDialogHost;

    public bool IsActionDetailsOpen => History.IsActionDetailsOpen;

    // ── Add-remark overlay (delegated to HistoryViewModel) ───────────────────

    public bool IsAddRemarkOpen => History.IsAddRemarkOpen;

    public IRelayCommand CloseAddRemarkCommand => History.CloseAddRemarkCommand;

    public IRelayCommand SaveRemarkCommand => History.SaveRemarkCommand;

    public ObservableCollection<FilterOption<LeaveRemarkStatusOption>> RemarkStatusOptions => History.RemarkStatusOptions;

    /// <summary>
    /// Reads and writes go straight to History; this object keeps no copy of the value.
    /// </summary>
    public FilterOption<LeaveRemarkStatusOption> SelectedRemarkStatus
    {
        get => History.SelectedRemarkStatus;
        set => History.SelectedRemarkStatus = value;
    }

    public string RemarkText
    {
        get => History.RemarkText;
        set => History.RemarkText = value;
    }

    // ── Zone 1 : chargement pilote ──────────────────────────────────────────

    public async Task InitializeAsync()
    {
        // The flag is set before the first await, so a second call made while loading returns at
        // once instead of starting a parallel load.
        if (_initialized) return;
        _initialized = true;
        try
        {
            // All six loads run concurrently, and WhenAll rethrows a failure only after every load
            // finishes. The flag stays true even after a failure, so another attempt needs
            // RefreshAsync.
            await Task.WhenAll(
                Dashboard.LoadAsync(),
                Requests.LoadAsync(),
                Balances.LoadAsync(),
                History.LoadAsync(),
                Calendar.LoadAsync(),
                Reports.LoadAsync());
        }
        catch (Exception ex)
        {
            Trace.TraceError(ex.ToString());
        }
    }

    /// <summary>Rafraîchit les données sans relancer les gestionnaires d'événements (IRefreshable).</summary>
    public async Task RefreshAsync()
    {
        // Clearing the flag lets InitializeAsync repeat the six-tab load; the handlers wired in
        // the constructor are not added again.
        _initialized = false;
        await InitializeAsync();
    }

    /// <summary>
    /// A lighter refresh that reloads only the dashboard and requests and passes the token to both.
    /// A cancellation surfaces as an exception and is traced like any other error.
    /// </summary>
    public async Task RefreshAfterLeaveMutationAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            await Task.WhenAll(
                Dashboard.LoadAsync(cancellationToken),
                Requests.LoadAsync(cancellationToken));
        }
        catch (Exception ex)
        {
            Trace.TraceError(ex.ToString());
        }
    }

    /// <summary>Tableau de bord + demandes + calendrier.</summary>
    public async Task RefreshDashboardRequestsAndCalendarAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            await Task.WhenAll(
                Dashboard.LoadAsync(cancellationToken),
                Requests.LoadAsync(cancellationToken),
                Calendar.LoadAsync(cancellationToken));
        }
        catch (Exception ex)
        {
            Trace.TraceError(ex.ToString());
        }
    }

    public void NavigateToRequestsTab()
    {
        // Setting index 1 runs OnSelectedTabIndexChanged, which closes request details and reloads
        // requests.
        SelectedTabIndex = 1;
    }

    [RelayCommand]
    private void SelectTab(string idx)
    {
        // The view passes the index as text, such as "3". int.Parse throws on non-numeric text,
        // and a number outside 0 to 5 matches no IsXTab flag and loads nothing.
        SelectedTabIndex = int.Parse(idx);
    }

    partial void OnSelectedTabIndexChanged(int value)
    {
        // Any tab change closes the request details panel, including a change that lands on the
        // requests tab.
        Requests.IsRequestDetailsOpen = false;
        // The task is discarded on purpose; OnTabActivatedAsync catches and traces its own errors.
        _ = OnTabActivatedAsync(value);
    }

    private void OnDialogsPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(LeavesDialogsViewModel.LeavesActiveDialogHost))
            OnPropertyChanged(nameof(LeavesActiveDialog));
    }

    private void OnHistoryPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(HistoryViewModel.IsActionDetailsOpen))
            OnPropertyChanged(nameof(IsActionDetailsOpen));
        if (e.PropertyName == nameof(HistoryViewModel.IsAddRemarkOpen))
            OnPropertyChanged(nameof(IsAddRemarkOpen));
        if (e.PropertyName == nameof(HistoryViewModel.SelectedHistoryItem))
            OnPropertyChanged(nameof(SelectedHistoryItem));
    }

    /// <summary>
    /// Only requests, history and reports are re-localized here.
    /// </summary>
    public void RefreshLocalized()
    {
        Requests.RefreshLocalized();
        History.RefreshLocalized();
        Reports.RefreshLocalized();
    }

    // ── Zone 2 : onglets paresseux ──────────────────────────────────────────

    public bool IsDashboardTab => SelectedTabIndex == 0;

    public bool IsRequestsTab => SelectedTabIndex == 1;

    public bool IsCalendarTab => SelectedTabIndex == 2;

    public bool IsBalancesTab => SelectedTabIndex == 3;

    public bool IsReportsTab => SelectedTabIndex == 4;

    public bool IsHistoryTab => SelectedTabIndex == 5;

    /// <summary>
    /// Each activation reloads only the chosen tab; for example, tab 3 calls Balances.LoadAsync.
    /// Unknown indices fall through the switch without doing anything.
    /// </summary>
    private async Task OnTabActivatedAsync(int tab)
    {
        try
        {
            switch (tab)
            {
                case 0:
                    await Dashboard.LoadAsync();
                    break;
                case 1:
                    await Requests.LoadAsync();
                    break;
                case 2:
                    await Calendar.LoadAsync();
                    break;
                case 3:
                    await Balances.LoadAsync();
                    break;
                case 4:
                    await Reports.LoadAsync();
                    break;
                case 5:
                    await History.LoadAsync();
                    break;
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError(ex.ToString());
        }
    }

}
